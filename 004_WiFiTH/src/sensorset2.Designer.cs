namespace WiFi_TH
{
    partial class sensorset2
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
            this.humidmaxalarmbox = new System.Windows.Forms.CheckBox();
            this.humidmaxbox = new System.Windows.Forms.TextBox();
            this.humidminalarmbox = new System.Windows.Forms.CheckBox();
            this.humidminbox = new System.Windows.Forms.TextBox();
            this.humidholdbox = new System.Windows.Forms.CheckBox();
            this.statuslabel = new System.Windows.Forms.Label();
            this.nextbutton = new System.Windows.Forms.Button();
            this.cancelbutton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // titlelabel
            // 
            this.titlelabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F);
            this.titlelabel.Text = "Humidity alarms";
            this.titlelabel.Location = new System.Drawing.Point(40, 30);
            this.titlelabel.Name = "titlelabel";
            this.titlelabel.Size = new System.Drawing.Size(700, 30);
            // 
            // humidmaxalarmbox
            // 
            this.humidmaxalarmbox.Text = "High humidity alarm (%):";
            this.humidmaxalarmbox.Location = new System.Drawing.Point(40, 90);
            this.humidmaxalarmbox.Name = "humidmaxalarmbox";
            this.humidmaxalarmbox.Size = new System.Drawing.Size(220, 20);
            this.humidmaxalarmbox.TabIndex = 0;
            // 
            // humidmaxbox
            // 
            this.humidmaxbox.ForeColor = System.Drawing.Color.Black;
            this.humidmaxbox.Location = new System.Drawing.Point(270, 90);
            this.humidmaxbox.Name = "humidmaxbox";
            this.humidmaxbox.Size = new System.Drawing.Size(100, 20);
            this.humidmaxbox.TabIndex = 1;
            // 
            // humidminalarmbox
            // 
            this.humidminalarmbox.Text = "Low humidity alarm (%):";
            this.humidminalarmbox.Location = new System.Drawing.Point(40, 130);
            this.humidminalarmbox.Name = "humidminalarmbox";
            this.humidminalarmbox.Size = new System.Drawing.Size(220, 20);
            this.humidminalarmbox.TabIndex = 2;
            // 
            // humidminbox
            // 
            this.humidminbox.ForeColor = System.Drawing.Color.Black;
            this.humidminbox.Location = new System.Drawing.Point(270, 130);
            this.humidminbox.Name = "humidminbox";
            this.humidminbox.Size = new System.Drawing.Size(100, 20);
            this.humidminbox.TabIndex = 3;
            // 
            // humidholdbox
            // 
            this.humidholdbox.Text = "Hold humidity alarms";
            this.humidholdbox.Location = new System.Drawing.Point(40, 170);
            this.humidholdbox.Name = "humidholdbox";
            this.humidholdbox.Size = new System.Drawing.Size(220, 20);
            this.humidholdbox.TabIndex = 4;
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
            this.nextbutton.TabIndex = 5;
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
            this.cancelbutton.TabIndex = 6;
            this.cancelbutton.Click += new System.EventHandler(this.cancelbutton_Click);
            // 
            // sensorset2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(85)))), ((int)(((byte)(85)))), ((int)(((byte)(85)))));
            this.ClientSize = new System.Drawing.Size(810, 497);
            this.ControlBox = false;
            this.Controls.Add(this.titlelabel);
            this.Controls.Add(this.humidmaxalarmbox);
            this.Controls.Add(this.humidmaxbox);
            this.Controls.Add(this.humidminalarmbox);
            this.Controls.Add(this.humidminbox);
            this.Controls.Add(this.humidholdbox);
            this.Controls.Add(this.statuslabel);
            this.Controls.Add(this.nextbutton);
            this.Controls.Add(this.cancelbutton);
            this.ForeColor = System.Drawing.Color.White;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "sensorset2";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "sensorset2";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        protected System.Windows.Forms.Label titlelabel;
        private System.Windows.Forms.CheckBox humidmaxalarmbox;
        private System.Windows.Forms.TextBox humidmaxbox;
        private System.Windows.Forms.CheckBox humidminalarmbox;
        private System.Windows.Forms.TextBox humidminbox;
        private System.Windows.Forms.CheckBox humidholdbox;
        protected System.Windows.Forms.Label statuslabel;
        private System.Windows.Forms.Button nextbutton;
        private System.Windows.Forms.Button cancelbutton;
    }
}
