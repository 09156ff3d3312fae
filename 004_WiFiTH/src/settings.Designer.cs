namespace WiFi_TH
{
    partial class settings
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
            this.securebox = new System.Windows.Forms.CheckBox();
            this.keylabel = new System.Windows.Forms.Label();
            this.keybox = new System.Windows.Forms.TextBox();
            this.hostlabel = new System.Windows.Forms.Label();
            this.hostbox = new System.Windows.Forms.ComboBox();
            this.dhcpbutton = new System.Windows.Forms.RadioButton();
            this.fixedbutton = new System.Windows.Forms.RadioButton();
            this.sensoripbox = new System.Windows.Forms.TextBox();
            this.statuslabel = new System.Windows.Forms.Label();
            this.nextbutton = new System.Windows.Forms.Button();
            this.cancelbutton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // titlelabel
            // 
            this.titlelabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F);
            this.titlelabel.Text = "Network settings";
            this.titlelabel.Location = new System.Drawing.Point(40, 30);
            this.titlelabel.Name = "titlelabel";
            this.titlelabel.Size = new System.Drawing.Size(700, 30);
            // 
            // securebox
            // 
            this.securebox.Text = "Secured network";
            this.securebox.Enabled = false;
            this.securebox.Location = new System.Drawing.Point(40, 90);
            this.securebox.Name = "securebox";
            this.securebox.Size = new System.Drawing.Size(300, 20);
            this.securebox.TabIndex = 0;
            // 
            // keylabel
            // 
            this.keylabel.Text = "Network key:";
            this.keylabel.Location = new System.Drawing.Point(40, 122);
            this.keylabel.Name = "keylabel";
            this.keylabel.Size = new System.Drawing.Size(150, 20);
            // 
            // keybox
            // 
            this.keybox.ForeColor = System.Drawing.Color.Black;
            this.keybox.UseSystemPasswordChar = true;
            this.keybox.Location = new System.Drawing.Point(200, 120);
            this.keybox.Name = "keybox";
            this.keybox.Size = new System.Drawing.Size(250, 20);
            this.keybox.TabIndex = 1;
            // 
            // hostlabel
            // 
            this.hostlabel.Text = "This PC's address:";
            this.hostlabel.Location = new System.Drawing.Point(40, 162);
            this.hostlabel.Name = "hostlabel";
            this.hostlabel.Size = new System.Drawing.Size(150, 20);
            // 
            // hostbox
            // 
            this.hostbox.ForeColor = System.Drawing.Color.Black;
            this.hostbox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.hostbox.Location = new System.Drawing.Point(200, 160);
            this.hostbox.Name = "hostbox";
            this.hostbox.Size = new System.Drawing.Size(250, 21);
            this.hostbox.TabIndex = 2;
            // 
            // dhcpbutton
            // 
            this.dhcpbutton.Checked = true;
            this.dhcpbutton.Text = "Sensor address from the router (DHCP)";
            this.dhcpbutton.Location = new System.Drawing.Point(40, 200);
            this.dhcpbutton.Name = "dhcpbutton";
            this.dhcpbutton.Size = new System.Drawing.Size(400, 20);
            this.dhcpbutton.TabIndex = 3;
            // 
            // fixedbutton
            // 
            this.fixedbutton.Text = "Fixed sensor address:";
            this.fixedbutton.Location = new System.Drawing.Point(40, 230);
            this.fixedbutton.Name = "fixedbutton";
            this.fixedbutton.Size = new System.Drawing.Size(150, 20);
            this.fixedbutton.TabIndex = 4;
            // 
            // sensoripbox
            // 
            this.sensoripbox.ForeColor = System.Drawing.Color.Black;
            this.sensoripbox.Location = new System.Drawing.Point(200, 230);
            this.sensoripbox.Name = "sensoripbox";
            this.sensoripbox.Size = new System.Drawing.Size(250, 20);
            this.sensoripbox.TabIndex = 5;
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
            this.nextbutton.TabIndex = 6;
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
            this.cancelbutton.TabIndex = 7;
            this.cancelbutton.Click += new System.EventHandler(this.cancelbutton_Click);
            // 
            // settings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(85)))), ((int)(((byte)(85)))), ((int)(((byte)(85)))));
            this.ClientSize = new System.Drawing.Size(810, 497);
            this.ControlBox = false;
            this.Controls.Add(this.titlelabel);
            this.Controls.Add(this.securebox);
            this.Controls.Add(this.keylabel);
            this.Controls.Add(this.keybox);
            this.Controls.Add(this.hostlabel);
            this.Controls.Add(this.hostbox);
            this.Controls.Add(this.dhcpbutton);
            this.Controls.Add(this.fixedbutton);
            this.Controls.Add(this.sensoripbox);
            this.Controls.Add(this.statuslabel);
            this.Controls.Add(this.nextbutton);
            this.Controls.Add(this.cancelbutton);
            this.ForeColor = System.Drawing.Color.White;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "settings";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "settings";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Label titlelabel;
        private System.Windows.Forms.CheckBox securebox;
        private System.Windows.Forms.Label keylabel;
        private System.Windows.Forms.TextBox keybox;
        private System.Windows.Forms.Label hostlabel;
        private System.Windows.Forms.ComboBox hostbox;
        private System.Windows.Forms.RadioButton dhcpbutton;
        private System.Windows.Forms.RadioButton fixedbutton;
        private System.Windows.Forms.TextBox sensoripbox;
        private System.Windows.Forms.Label statuslabel;
        private System.Windows.Forms.Button nextbutton;
        private System.Windows.Forms.Button cancelbutton;
    }
}
