namespace WiFi_TH
{
    partial class startpage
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
            this.newsensorbutton = new System.Windows.Forms.Button();
            this.sensorlistbutton = new System.Windows.Forms.Button();
            this.updatebutton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // titlelabel
            // 
            this.titlelabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 16F);
            this.titlelabel.ForeColor = System.Drawing.Color.White;
            this.titlelabel.Location = new System.Drawing.Point(40, 40);
            this.titlelabel.Name = "titlelabel";
            this.titlelabel.Size = new System.Drawing.Size(700, 30);
            // 
            // newsensorbutton
            // 
            this.newsensorbutton.Location = new System.Drawing.Point(40, 120);
            this.newsensorbutton.Name = "newsensorbutton";
            this.newsensorbutton.Size = new System.Drawing.Size(220, 40);
            this.newsensorbutton.TabIndex = 0;
            this.newsensorbutton.Text = "Set up a new sensor (USB)";
            this.newsensorbutton.UseVisualStyleBackColor = true;
            this.newsensorbutton.Click += new System.EventHandler(this.newsensorbutton_Click);
            // 
            // sensorlistbutton
            // 
            this.sensorlistbutton.Location = new System.Drawing.Point(40, 180);
            this.sensorlistbutton.Name = "sensorlistbutton";
            this.sensorlistbutton.Size = new System.Drawing.Size(220, 40);
            this.sensorlistbutton.TabIndex = 1;
            this.sensorlistbutton.Text = "View sensors";
            this.sensorlistbutton.UseVisualStyleBackColor = true;
            this.sensorlistbutton.Click += new System.EventHandler(this.sensorlistbutton_Click);
            // 
            // updatebutton
            // 
            this.updatebutton.Location = new System.Drawing.Point(40, 240);
            this.updatebutton.Name = "updatebutton";
            this.updatebutton.Size = new System.Drawing.Size(220, 40);
            this.updatebutton.TabIndex = 2;
            this.updatebutton.Text = "Check for updates";
            this.updatebutton.UseVisualStyleBackColor = true;
            this.updatebutton.Click += new System.EventHandler(this.updatebutton_Click);
            // 
            // startpage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(85)))), ((int)(((byte)(85)))), ((int)(((byte)(85)))));
            this.ClientSize = new System.Drawing.Size(810, 497);
            this.ControlBox = false;
            this.Controls.Add(this.titlelabel);
            this.Controls.Add(this.newsensorbutton);
            this.Controls.Add(this.sensorlistbutton);
            this.Controls.Add(this.updatebutton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "startpage";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "startpage";
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Label titlelabel;
        private System.Windows.Forms.Button newsensorbutton;
        private System.Windows.Forms.Button sensorlistbutton;
        private System.Windows.Forms.Button updatebutton;
    }
}
