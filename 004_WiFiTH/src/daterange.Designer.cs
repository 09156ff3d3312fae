namespace WiFi_TH
{
    partial class daterange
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
            this.filelabel = new System.Windows.Forms.Label();
            this.spanlabel = new System.Windows.Forms.Label();
            this.statuslabel = new System.Windows.Forms.Label();
            this.viewbutton = new System.Windows.Forms.Button();
            this.cancelbutton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // titlelabel
            // 
            this.titlelabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F);
            this.titlelabel.Text = "Export sensor data";
            this.titlelabel.Location = new System.Drawing.Point(40, 30);
            this.titlelabel.Name = "titlelabel";
            this.titlelabel.Size = new System.Drawing.Size(700, 30);
            // 
            // filelabel
            // 
            this.filelabel.Location = new System.Drawing.Point(40, 90);
            this.filelabel.Name = "filelabel";
            this.filelabel.Size = new System.Drawing.Size(720, 40);
            // 
            // spanlabel
            // 
            this.spanlabel.Location = new System.Drawing.Point(40, 140);
            this.spanlabel.Name = "spanlabel";
            this.spanlabel.Size = new System.Drawing.Size(720, 20);
            // 
            // statuslabel
            // 
            this.statuslabel.ForeColor = System.Drawing.Color.Yellow;
            this.statuslabel.Location = new System.Drawing.Point(40, 380);
            this.statuslabel.Name = "statuslabel";
            this.statuslabel.Size = new System.Drawing.Size(720, 60);
            // 
            // viewbutton
            // 
            this.viewbutton.Text = "View chart";
            this.viewbutton.ForeColor = System.Drawing.Color.Black;
            this.viewbutton.UseVisualStyleBackColor = true;
            this.viewbutton.Location = new System.Drawing.Point(540, 440);
            this.viewbutton.Name = "viewbutton";
            this.viewbutton.Size = new System.Drawing.Size(110, 30);
            this.viewbutton.TabIndex = 0;
            this.viewbutton.Click += new System.EventHandler(this.viewbutton_Click);
            // 
            // cancelbutton
            // 
            this.cancelbutton.Text = "Cancel";
            this.cancelbutton.ForeColor = System.Drawing.Color.Black;
            this.cancelbutton.UseVisualStyleBackColor = true;
            this.cancelbutton.Location = new System.Drawing.Point(660, 440);
            this.cancelbutton.Name = "cancelbutton";
            this.cancelbutton.Size = new System.Drawing.Size(110, 30);
            this.cancelbutton.TabIndex = 1;
            this.cancelbutton.Click += new System.EventHandler(this.cancelbutton_Click);
            // 
            // daterange
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(85)))), ((int)(((byte)(85)))), ((int)(((byte)(85)))));
            this.ClientSize = new System.Drawing.Size(810, 497);
            this.ControlBox = false;
            this.Controls.Add(this.titlelabel);
            this.Controls.Add(this.filelabel);
            this.Controls.Add(this.spanlabel);
            this.Controls.Add(this.statuslabel);
            this.Controls.Add(this.viewbutton);
            this.Controls.Add(this.cancelbutton);
            this.ForeColor = System.Drawing.Color.White;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "daterange";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "daterange";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Label titlelabel;
        private System.Windows.Forms.Label filelabel;
        private System.Windows.Forms.Label spanlabel;
        private System.Windows.Forms.Label statuslabel;
        private System.Windows.Forms.Button viewbutton;
        private System.Windows.Forms.Button cancelbutton;
    }
}
