namespace WiFi_TH
{
    partial class sensorset
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.titlelabel = new System.Windows.Forms.Label();
            this.loggingpanel = new System.Windows.Forms.Panel();
            this.namelabel = new System.Windows.Forms.Label();
            this.namebox = new System.Windows.Forms.TextBox();
            this.periodlabel = new System.Windows.Forms.Label();
            this.periodbox = new System.Windows.Forms.NumericUpDown();
            this.nosampleslabel = new System.Windows.Forms.Label();
            this.nosamplesbox = new System.Windows.Forms.NumericUpDown();
            this.unitlabel = new System.Windows.Forms.Label();
            this.celsiusbutton = new System.Windows.Forms.RadioButton();
            this.fahrenheitbutton = new System.Windows.Forms.RadioButton();
            this.alarmpanel = new System.Windows.Forms.Panel();
            this.tempmaxalarmbox = new System.Windows.Forms.CheckBox();
            this.tempmaxbox = new System.Windows.Forms.TextBox();
            this.tempminalarmbox = new System.Windows.Forms.CheckBox();
            this.tempminbox = new System.Windows.Forms.TextBox();
            this.tempholdbox = new System.Windows.Forms.CheckBox();
            this.statuslabel = new System.Windows.Forms.Label();
            this.nextbutton = new System.Windows.Forms.Button();
            this.cancelbutton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // titlelabel
            // 
            this.titlelabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F);
            this.titlelabel.Text = "Sensor settings";
            this.titlelabel.Location = new System.Drawing.Point(40, 30);
            this.titlelabel.Name = "titlelabel";
            this.titlelabel.Size = new System.Drawing.Size(700, 30);
            // 
            // loggingpanel
            // 
            this.loggingpanel.Location = new System.Drawing.Point(40, 80);
            this.loggingpanel.Name = "loggingpanel";
            this.loggingpanel.Size = new System.Drawing.Size(360, 290);
            this.loggingpanel.TabIndex = 0;
            this.loggingpanel.Controls.Add(this.namelabel);
            this.loggingpanel.Controls.Add(this.namebox);
            this.loggingpanel.Controls.Add(this.periodlabel);
            this.loggingpanel.Controls.Add(this.periodbox);
            this.loggingpanel.Controls.Add(this.nosampleslabel);
            this.loggingpanel.Controls.Add(this.nosamplesbox);
            this.loggingpanel.Controls.Add(this.unitlabel);
            this.loggingpanel.Controls.Add(this.celsiusbutton);
            this.loggingpanel.Controls.Add(this.fahrenheitbutton);
            // 
            // namelabel
            // 
            this.namelabel.Text = "Name:";
            this.namelabel.Location = new System.Drawing.Point(0, 2);
            this.namelabel.Name = "namelabel";
            this.namelabel.Size = new System.Drawing.Size(190, 20);
            // 
            // namebox
            // 
            this.namebox.ForeColor = System.Drawing.Color.Black;
            this.namebox.MaxLength = 12;
            this.namebox.Location = new System.Drawing.Point(200, 0);
            this.namebox.Name = "namebox";
            this.namebox.Size = new System.Drawing.Size(140, 20);
            this.namebox.TabIndex = 1;
            // 
            // periodlabel
            // 
            this.periodlabel.Text = "Sample period (seconds):";
            this.periodlabel.Location = new System.Drawing.Point(0, 42);
            this.periodlabel.Name = "periodlabel";
            this.periodlabel.Size = new System.Drawing.Size(190, 20);
            // 
            // periodbox
            // 
            this.periodbox.ForeColor = System.Drawing.Color.Black;
            this.periodbox.Minimum = new decimal(new int[] { 10, 0, 0, 0 });
            this.periodbox.Maximum = new decimal(new int[] { 86400, 0, 0, 0 });
            this.periodbox.Location = new System.Drawing.Point(200, 40);
            this.periodbox.Name = "periodbox";
            this.periodbox.Size = new System.Drawing.Size(140, 20);
            this.periodbox.TabIndex = 2;
            // 
            // nosampleslabel
            // 
            this.nosampleslabel.Text = "Readings per transmission:";
            this.nosampleslabel.Location = new System.Drawing.Point(0, 82);
            this.nosampleslabel.Name = "nosampleslabel";
            this.nosampleslabel.Size = new System.Drawing.Size(190, 20);
            // 
            // nosamplesbox
            // 
            this.nosamplesbox.ForeColor = System.Drawing.Color.Black;
            this.nosamplesbox.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nosamplesbox.Maximum = new decimal(new int[] { 100, 0, 0, 0 });
            this.nosamplesbox.Location = new System.Drawing.Point(200, 80);
            this.nosamplesbox.Name = "nosamplesbox";
            this.nosamplesbox.Size = new System.Drawing.Size(140, 20);
            this.nosamplesbox.TabIndex = 3;
            // 
            // unitlabel
            // 
            this.unitlabel.Text = "Temperature unit:";
            this.unitlabel.Location = new System.Drawing.Point(0, 122);
            this.unitlabel.Name = "unitlabel";
            this.unitlabel.Size = new System.Drawing.Size(190, 20);
            // 
            // celsiusbutton
            // 
            this.celsiusbutton.Text = "°C";
            this.celsiusbutton.Location = new System.Drawing.Point(200, 120);
            this.celsiusbutton.Name = "celsiusbutton";
            this.celsiusbutton.Size = new System.Drawing.Size(60, 20);
            this.celsiusbutton.TabIndex = 4;
            this.celsiusbutton.CheckedChanged += new System.EventHandler(this.unit_CheckedChanged);
            // 
            // fahrenheitbutton
            // 
            this.fahrenheitbutton.Text = "°F";
            this.fahrenheitbutton.Location = new System.Drawing.Point(270, 120);
            this.fahrenheitbutton.Name = "fahrenheitbutton";
            this.fahrenheitbutton.Size = new System.Drawing.Size(60, 20);
            this.fahrenheitbutton.TabIndex = 5;
            // 
            // alarmpanel
            // 
            this.alarmpanel.Location = new System.Drawing.Point(420, 80);
            this.alarmpanel.Name = "alarmpanel";
            this.alarmpanel.Size = new System.Drawing.Size(360, 290);
            this.alarmpanel.TabIndex = 6;
            this.alarmpanel.Controls.Add(this.tempmaxalarmbox);
            this.alarmpanel.Controls.Add(this.tempmaxbox);
            this.alarmpanel.Controls.Add(this.tempminalarmbox);
            this.alarmpanel.Controls.Add(this.tempminbox);
            this.alarmpanel.Controls.Add(this.tempholdbox);
            // 
            // tempmaxalarmbox
            // 
            this.tempmaxalarmbox.Text = "High temperature alarm:";
            this.tempmaxalarmbox.Location = new System.Drawing.Point(0, 0);
            this.tempmaxalarmbox.Name = "tempmaxalarmbox";
            this.tempmaxalarmbox.Size = new System.Drawing.Size(220, 20);
            this.tempmaxalarmbox.TabIndex = 7;
            // 
            // tempmaxbox
            // 
            this.tempmaxbox.ForeColor = System.Drawing.Color.Black;
            this.tempmaxbox.Location = new System.Drawing.Point(230, 0);
            this.tempmaxbox.Name = "tempmaxbox";
            this.tempmaxbox.Size = new System.Drawing.Size(100, 20);
            this.tempmaxbox.TabIndex = 8;
            // 
            // tempminalarmbox
            // 
            this.tempminalarmbox.Text = "Low temperature alarm:";
            this.tempminalarmbox.Location = new System.Drawing.Point(0, 40);
            this.tempminalarmbox.Name = "tempminalarmbox";
            this.tempminalarmbox.Size = new System.Drawing.Size(220, 20);
            this.tempminalarmbox.TabIndex = 9;
            // 
            // tempminbox
            // 
            this.tempminbox.ForeColor = System.Drawing.Color.Black;
            this.tempminbox.Location = new System.Drawing.Point(230, 40);
            this.tempminbox.Name = "tempminbox";
            this.tempminbox.Size = new System.Drawing.Size(100, 20);
            this.tempminbox.TabIndex = 10;
            // 
            // tempholdbox
            // 
            this.tempholdbox.Text = "Hold temperature alarms";
            this.tempholdbox.Location = new System.Drawing.Point(0, 80);
            this.tempholdbox.Name = "tempholdbox";
            this.tempholdbox.Size = new System.Drawing.Size(220, 20);
            this.tempholdbox.TabIndex = 11;
            // 
            // statuslabel
            // 
            this.statuslabel.ForeColor = System.Drawing.Color.Yellow;
            this.statuslabel.Location = new System.Drawing.Point(40, 380);
            this.statuslabel.Name = "statuslabel";
            this.statuslabel.Size = new System.Drawing.Size(720, 60);
            // 
            // nextbutton
            // 
            this.nextbutton.Text = "Next";
            this.nextbutton.ForeColor = System.Drawing.Color.Black;
            this.nextbutton.UseVisualStyleBackColor = true;
            this.nextbutton.Location = new System.Drawing.Point(540, 440);
            this.nextbutton.Name = "nextbutton";
            this.nextbutton.Size = new System.Drawing.Size(110, 30);
            this.nextbutton.TabIndex = 12;
            this.nextbutton.Click += new System.EventHandler(this.nextbutton_Click);
            // 
            // cancelbutton
            // 
            this.cancelbutton.Text = "Cancel";
            this.cancelbutton.ForeColor = System.Drawing.Color.Black;
            this.cancelbutton.UseVisualStyleBackColor = true;
            this.cancelbutton.Location = new System.Drawing.Point(660, 440);
            this.cancelbutton.Name = "cancelbutton";
            this.cancelbutton.Size = new System.Drawing.Size(110, 30);
            this.cancelbutton.TabIndex = 13;
            this.cancelbutton.Click += new System.EventHandler(this.cancelbutton_Click);
            // 
            // sensorset
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(85)))), ((int)(((byte)(85)))), ((int)(((byte)(85)))));
            this.ClientSize = new System.Drawing.Size(810, 497);
            this.ControlBox = false;
            this.Controls.Add(this.titlelabel);
            this.Controls.Add(this.loggingpanel);
            this.Controls.Add(this.alarmpanel);
            this.Controls.Add(this.statuslabel);
            this.Controls.Add(this.nextbutton);
            this.Controls.Add(this.cancelbutton);
            this.ForeColor = System.Drawing.Color.White;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "sensorset";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "sensorset";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        protected System.Windows.Forms.Label titlelabel;
        protected System.Windows.Forms.Panel loggingpanel;
        private System.Windows.Forms.Label namelabel;
        private System.Windows.Forms.TextBox namebox;
        private System.Windows.Forms.Label periodlabel;
        private System.Windows.Forms.NumericUpDown periodbox;
        private System.Windows.Forms.Label nosampleslabel;
        private System.Windows.Forms.NumericUpDown nosamplesbox;
        private System.Windows.Forms.Label unitlabel;
        private System.Windows.Forms.RadioButton celsiusbutton;
        private System.Windows.Forms.RadioButton fahrenheitbutton;
        protected System.Windows.Forms.Panel alarmpanel;
        private System.Windows.Forms.CheckBox tempmaxalarmbox;
        private System.Windows.Forms.TextBox tempmaxbox;
        private System.Windows.Forms.CheckBox tempminalarmbox;
        private System.Windows.Forms.TextBox tempminbox;
        private System.Windows.Forms.CheckBox tempholdbox;
        protected System.Windows.Forms.Label statuslabel;
        private System.Windows.Forms.Button nextbutton;
        private System.Windows.Forms.Button cancelbutton;
    }
}
