namespace WiFi_TH
{
    partial class modal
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
            this.waitlabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // waitlabel
            // 
            this.waitlabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F);
            this.waitlabel.Text = "Please wait...";
            this.waitlabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.waitlabel.Location = new System.Drawing.Point(40, 200);
            this.waitlabel.Name = "waitlabel";
            this.waitlabel.Size = new System.Drawing.Size(720, 40);
            // 
            // modal
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(85)))), ((int)(((byte)(85)))), ((int)(((byte)(85)))));
            this.ClientSize = new System.Drawing.Size(810, 497);
            this.ControlBox = false;
            this.Controls.Add(this.waitlabel);
            this.ForeColor = System.Drawing.Color.White;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "modal";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "modal";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Label waitlabel;
    }
}
