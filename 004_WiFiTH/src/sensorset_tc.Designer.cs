namespace WiFi_TH
{
    partial class sensorset_tc
    {

        private void InitializeComponent()
        {
            this.probelabel = new System.Windows.Forms.Label();
            this.probebox = new System.Windows.Forms.NumericUpDown();
            this.delaylabel = new System.Windows.Forms.Label();
            this.delaybox = new System.Windows.Forms.NumericUpDown();
            this.auditbox = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // probelabel
            // 
            this.probelabel.Text = "Probe type:";
            this.probelabel.Location = new System.Drawing.Point(0, 122);
            this.probelabel.Name = "probelabel";
            this.probelabel.Size = new System.Drawing.Size(220, 20);
            // 
            // probebox
            // 
            this.probebox.ForeColor = System.Drawing.Color.Black;
            this.probebox.Minimum = new decimal(new int[] { 0, 0, 0, 0 });
            this.probebox.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
            this.probebox.Location = new System.Drawing.Point(230, 120);
            this.probebox.Name = "probebox";
            this.probebox.Size = new System.Drawing.Size(100, 20);
            this.probebox.TabIndex = 0;
            // 
            // delaylabel
            // 
            this.delaylabel.Text = "Alarm delay:";
            this.delaylabel.Location = new System.Drawing.Point(0, 162);
            this.delaylabel.Name = "delaylabel";
            this.delaylabel.Size = new System.Drawing.Size(220, 20);
            // 
            // delaybox
            // 
            this.delaybox.ForeColor = System.Drawing.Color.Black;
            this.delaybox.Minimum = new decimal(new int[] { 0, 0, 0, 0 });
            this.delaybox.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
            this.delaybox.Location = new System.Drawing.Point(230, 160);
            this.delaybox.Name = "delaybox";
            this.delaybox.Size = new System.Drawing.Size(100, 20);
            this.delaybox.TabIndex = 1;
            // 
            // auditbox
            // 
            this.auditbox.Text = "Audit";
            this.auditbox.Location = new System.Drawing.Point(0, 200);
            this.auditbox.Name = "auditbox";
            this.auditbox.Size = new System.Drawing.Size(220, 20);
            this.auditbox.TabIndex = 2;
            this.alarmpanel.Controls.Add(this.probelabel);
            this.alarmpanel.Controls.Add(this.probebox);
            this.alarmpanel.Controls.Add(this.delaylabel);
            this.alarmpanel.Controls.Add(this.delaybox);
            this.alarmpanel.Controls.Add(this.auditbox);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Label probelabel;
        private System.Windows.Forms.NumericUpDown probebox;
        private System.Windows.Forms.Label delaylabel;
        private System.Windows.Forms.NumericUpDown delaybox;
        private System.Windows.Forms.CheckBox auditbox;
    }
}
