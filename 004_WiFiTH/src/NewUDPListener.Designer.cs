namespace WiFi_TH
{
    partial class NewUDPListener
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
            this.components = new System.ComponentModel.Container();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.timer2 = new System.Windows.Forms.Timer(this.components);
            this.timer3 = new System.Windows.Forms.Timer(this.components);
            this.checkCloseTimer = new System.Windows.Forms.Timer(this.components);
            this.timeOutTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // timer1
            // 
            this.timer1.Interval = 500;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // timer2
            // 
            this.timer2.Interval = 1000;
            this.timer2.Tick += new System.EventHandler(this.timer2_Tick);
            // 
            // timer3
            // 
            this.timer3.Interval = 1000;
            this.timer3.Tick += new System.EventHandler(this.timer3_Tick);
            // 
            // checkCloseTimer
            // 
            this.checkCloseTimer.Enabled = true;
            this.checkCloseTimer.Interval = 1000;
            this.checkCloseTimer.Tick += new System.EventHandler(this.checkCloseTimer_Tick);
            // 
            // timeOutTimer
            // 
            this.timeOutTimer.Interval = 10000;
            this.timeOutTimer.Tick += new System.EventHandler(this.timeOutTimer_Tick);
            // 
            // NewUDPListener
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.BackgroundImage = global::WiFi_TH.Properties.Resources.backgroundbig;
            this.ClientSize = new System.Drawing.Size(10, 10);
            this.ControlBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximumSize = new System.Drawing.Size(10, 10);
            this.MinimumSize = new System.Drawing.Size(10, 10);
            this.Name = "NewUDPListener";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "NewUDPListener";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.NewUDPListener_FormClosing);
            this.Load += new System.EventHandler(this.NewUDPListener_Load);
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Timer timer2;
        private System.Windows.Forms.Timer timer3;
        private System.Windows.Forms.Timer checkCloseTimer;
        private System.Windows.Forms.Timer timeOutTimer;
    }
}
