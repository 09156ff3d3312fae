// Stand-in for System.Data.OleDb, compiled into 004 off Windows only: Mono's own OleDb throws
// "not implemented". It runs the program's SQL, as written, on an SQLite file through
// Mono.Data.Sqlite. Only the members 004 calls are here.
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection : IDisposable
    {
        // One SQLite connection serves every thread of the program, one statement at a time.
        internal static readonly object Gate = new object();
        internal SqliteConnection Sqlite;

        public string ConnectionString { get; set; }

        public ConnectionState State
        {
            get { return Sqlite == null ? ConnectionState.Closed : Sqlite.State; }
        }

        public void Open()
        {
            Match m = Regex.Match(ConnectionString ?? "", @"Data Source=([^;]+)", RegexOptions.IgnoreCase);
            if (!m.Success)
            {
                throw new InvalidOperationException("The connection string names no Data Source.");
            }
            lock (Gate)
            {
                Sqlite = new SqliteConnection("Data Source=" + m.Groups[1].Value.Trim());
                Sqlite.Open();
            }
        }

        public void Close()
        {
            lock (Gate)
            {
                if (Sqlite != null)
                {
                    Sqlite.Close();
                    Sqlite.Dispose();
                    Sqlite = null;
                }
            }
        }

        public void Dispose()
        {
            Close();
        }
    }

    public class OleDbParameterCollection
    {
        internal readonly List<object> Values = new List<object>();

        /// <summary>
        /// OleDb binds by position, so the name is not used.
        /// </summary>
        public object AddWithValue(string parameterName, object value)
        {
            Values.Add(value);
            // Returns the value itself, where the framework collection returns the OleDbParameter
            // it adds.
            return value;
        }
    }

    public class OleDbCommand : IDisposable
    {
        static readonly Regex joinUpdate = new Regex(@"^\s*UPDATE\s+(\w+)\s+INNER\s+JOIN\s+(\w+)\s+ON\s+(.+?)\s+SET\s+(.+?)\s+WHERE\s+(.+)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        static readonly Regex dateText = new Regex(@"^\d{1,4}[/.-]\d{1,2}[/.-]\d{1,4} \d{1,2}:\d{1,2}(:\d{1,2})?$");

        public string CommandText { get; set; }
        public OleDbConnection Connection { get; set; }
        public OleDbParameterCollection Parameters { get; private set; }

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            CommandText = cmdText;
            Connection = connection;
            Parameters = new OleDbParameterCollection();
        }

        public int ExecuteNonQuery()
        {
            lock (OleDbConnection.Gate)
            {
                using (SqliteCommand cmd = Build())
                {
                    return cmd.ExecuteNonQuery();
                }
            }
        }

        public object ExecuteScalar()
        {
            lock (OleDbConnection.Gate)
            {
                using (SqliteCommand cmd = Build())
                {
                    return cmd.ExecuteScalar();
                }
            }
        }

        internal DataTable Fill(DataTable table)
        {
            lock (OleDbConnection.Gate)
            {
                using (SqliteCommand cmd = Build())
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        if (!table.Columns.Contains(reader.GetName(i)))
                        {
                            table.Columns.Add(reader.GetName(i), reader.GetFieldType(i));
                        }
                    }
                    object[] values = new object[reader.FieldCount];
                    while (reader.Read())
                    {
                        reader.GetValues(values);
                        table.Rows.Add(values);
                    }
                }
            }
            return table;
        }

        /// <summary>
        /// Rewrites the OleDb dialect for SQLite: @name markers become positional ?, now() the
        /// local time, and UPDATE a INNER JOIN b ON .. SET b.x = .. WHERE .. an UPDATE .. FROM.
        /// Date and time text is bound as a date.
        /// </summary>
        SqliteCommand Build()
        {
            if (Connection == null || Connection.Sqlite == null)
            {
                throw new InvalidOperationException("The connection is not open.");
            }
            string sql = Regex.Replace(CommandText, @"@\w+", "?");
            sql = Regex.Replace(sql, @"\bnow\(\)", "datetime('now','localtime')", RegexOptions.IgnoreCase);
            Match m = joinUpdate.Match(sql);
            if (m.Success)
            {
                string target = Regex.Match(m.Groups[4].Value, @"^\s*(\w+)\.").Groups[1].Value;
                string other = target.Equals(m.Groups[1].Value, StringComparison.OrdinalIgnoreCase) ? m.Groups[2].Value : m.Groups[1].Value;
                string sets = Regex.Replace(m.Groups[4].Value, @"(^|,)\s*" + target + @"\.(\w+)\s*=", "$1 $2 =", RegexOptions.IgnoreCase);
                sql = "UPDATE " + target + " SET " + sets + " FROM " + other + " WHERE (" + m.Groups[3].Value + ") AND (" + m.Groups[5].Value + ")";
            }
            SqliteCommand cmd = new SqliteCommand(sql, Connection.Sqlite);
            foreach (object value in Parameters.Values)
            {
                object v = value;
                DateTime dt;
                if (v is string && dateText.IsMatch((string)v) && DateTime.TryParse((string)v, CultureInfo.CurrentCulture, DateTimeStyles.None, out dt))
                {
                    v = dt;
                }
                else if (v is bool)
                {
                    v = (bool)v ? 1 : 0;
                }
                else if (v is uint)
                {
                    v = (long)(uint)v;
                }
                cmd.Parameters.Add(new SqliteParameter { Value = v });
            }
            return cmd;
        }

        public void Dispose()
        {
        }
    }

    public class OleDbDataAdapter : IDisposable
    {
        public OleDbCommand SelectCommand { get; set; }

        public OleDbDataAdapter()
        {
        }

        public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
        {
            SelectCommand = new OleDbCommand(selectCommandText, selectConnection);
        }

        public int Fill(DataSet dataSet)
        {
            DataTable table = dataSet.Tables.Count > 0 ? dataSet.Tables[0] : dataSet.Tables.Add("Table");
            // Returns every row the table holds, earlier rows included, where the framework
            // adapter counts only the rows it adds. It also fills the first table whatever its
            // name, where the framework uses one named Table.
            return SelectCommand.Fill(table).Rows.Count;
        }

        public int Fill(DataTable dataTable)
        {
            return SelectCommand.Fill(dataTable).Rows.Count;
        }

        public void Dispose()
        {
        }
    }
}
