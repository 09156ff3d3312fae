namespace WiFi_TH
{
    partial class success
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
            this.summarylabel = new System.Windows.Forms.Label();
            this.statuslabel = new System.Windows.Forms.Label();
            this.retrybutton = new System.Windows.Forms.Button();
            this.nextbutton = new System.Windows.Forms.Button();
            this.cancelbutton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // titlelabel
            // 
            this.titlelabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F);
            this.titlelabel.Text = "Save the settings to the sensor";
            this.titlelabel.Location = new System.Drawing.Point(40, 30);
            this.titlelabel.Name = "titlelabel";
            this.titlelabel.Size = new System.Drawing.Size(700, 30);
            // 
            // summarylabel
            // 
            this.summarylabel.Location = new System.Drawing.Point(40, 80);
            this.summarylabel.Name = "summarylabel";
            this.summarylabel.Size = new System.Drawing.Size(720, 290);
            // 
            // statuslabel
            // 
            this.statuslabel.ForeColor = System.Drawing.Color.Yellow;
            this.statuslabel.Location = new System.Drawing.Point(40, 380);
            this.statuslabel.Name = "statuslabel";
            this.statuslabel.Size = new System.Drawing.Size(720, 60);
            // 
            // retrybutton
            // 
            this.retrybutton.Text = "Retry";
            this.retrybutton.ForeColor = System.Drawing.Color.Black;
            this.retrybutton.UseVisualStyleBackColor = true;
            this.retrybutton.Location = new System.Drawing.Point(420, 440);
            this.retrybutton.Name = "retrybutton";
            this.retrybutton.Size = new System.Drawing.Size(110, 30);
            this.retrybutton.TabIndex = 0;
            this.retrybutton.Click += new System.EventHandler(this.retrybutton_Click);
            // 
            // nextbutton
            // 
            this.nextbutton.Text = "Save";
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
            // success
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(85)))), ((int)(((byte)(85)))), ((int)(((byte)(85)))));
            this.ClientSize = new System.Drawing.Size(810, 497);
            this.ControlBox = false;
            this.Controls.Add(this.titlelabel);
            this.Controls.Add(this.summarylabel);
            this.Controls.Add(this.statuslabel);
            this.Controls.Add(this.retrybutton);
            this.Controls.Add(this.nextbutton);
            this.Controls.Add(this.cancelbutton);
            this.ForeColor = System.Drawing.Color.White;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "success";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "success";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        protected System.Windows.Forms.Label titlelabel;
        private System.Windows.Forms.Label summarylabel;
        protected System.Windows.Forms.Label statuslabel;
        private System.Windows.Forms.Button retrybutton;
        private System.Windows.Forms.Button nextbutton;
        private System.Windows.Forms.Button cancelbutton;
    }
}
