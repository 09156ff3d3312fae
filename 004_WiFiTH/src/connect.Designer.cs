namespace WiFi_TH
{
    partial class connect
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
            this.infolabel = new System.Windows.Forms.Label();
            this.portlabel = new System.Windows.Forms.Label();
            this.portbox = new System.Windows.Forms.ComboBox();
            this.statuslabel = new System.Windows.Forms.Label();
            this.nextbutton = new System.Windows.Forms.Button();
            this.cancelbutton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // titlelabel
            // 
            this.titlelabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F);
            this.titlelabel.Text = "Connect the sensor";
            this.titlelabel.Location = new System.Drawing.Point(40, 30);
            this.titlelabel.Name = "titlelabel";
            this.titlelabel.Size = new System.Drawing.Size(700, 30);
            // 
            // infolabel
            // 
            this.infolabel.Text = "Plug the sensor into a USB port of this PC, choose its port and press Connect.";
            this.infolabel.Location = new System.Drawing.Point(40, 90);
            this.infolabel.Name = "infolabel";
            this.infolabel.Size = new System.Drawing.Size(700, 20);
            // 
            // portlabel
            // 
            this.portlabel.Text = "Port:";
            this.portlabel.Location = new System.Drawing.Point(40, 132);
            this.portlabel.Name = "portlabel";
            this.portlabel.Size = new System.Drawing.Size(60, 20);
            // 
            // portbox
            // 
            this.portbox.ForeColor = System.Drawing.Color.Black;
            this.portbox.Location = new System.Drawing.Point(110, 130);
            this.portbox.Name = "portbox";
            this.portbox.Size = new System.Drawing.Size(250, 21);
            this.portbox.TabIndex = 0;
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
            this.nextbutton.Text = "Connect";
            this.nextbutton.ForeColor = System.Drawing.Color.Black;
            this.nextbutton.UseVisualStyleBackColor = true;
            this.nextbutton.Location = new System.Drawing.Point(540, 440);
            this.nextbutton.Name = "nextbutton";
            this.nextbutton.Size = new System.Drawing.Size(110, 30);
            this.nextbutton.TabIndex = 1;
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
            this.cancelbutton.TabIndex = 2;
            this.cancelbutton.Click += new System.EventHandler(this.cancelbutton_Click);
            // 
            // connect
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(85)))), ((int)(((byte)(85)))), ((int)(((byte)(85)))));
            this.ClientSize = new System.Drawing.Size(810, 497);
            this.ControlBox = false;
            this.Controls.Add(this.titlelabel);
            this.Controls.Add(this.infolabel);
            this.Controls.Add(this.portlabel);
            this.Controls.Add(this.portbox);
            this.Controls.Add(this.statuslabel);
            this.Controls.Add(this.nextbutton);
            this.Controls.Add(this.cancelbutton);
            this.ForeColor = System.Drawing.Color.White;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "connect";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "connect";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Label titlelabel;
        private System.Windows.Forms.Label infolabel;
        private System.Windows.Forms.Label portlabel;
        private System.Windows.Forms.ComboBox portbox;
        private System.Windows.Forms.Label statuslabel;
        private System.Windows.Forms.Button nextbutton;
        private System.Windows.Forms.Button cancelbutton;
    }
}
