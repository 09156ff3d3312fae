namespace WiFi_TH
{
    partial class final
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
            this.readingtimer = new System.Windows.Forms.Timer(this.components);
            this.titlelabel = new System.Windows.Forms.Label();
            this.readinglabel = new System.Windows.Forms.Label();
            this.finishbutton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // readingtimer
            // 
            this.readingtimer.Interval = 500;
            this.readingtimer.Tick += new System.EventHandler(this.readingtimer_Tick);
            // 
            // titlelabel
            // 
            this.titlelabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F);
            this.titlelabel.Text = "The sensor is set up";
            this.titlelabel.Location = new System.Drawing.Point(40, 30);
            this.titlelabel.Name = "titlelabel";
            this.titlelabel.Size = new System.Drawing.Size(700, 30);
            // 
            // readinglabel
            // 
            this.readinglabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
            this.readinglabel.Text = "Waiting for the first reading from the sensor...";
            this.readinglabel.Location = new System.Drawing.Point(40, 90);
            this.readinglabel.Name = "readinglabel";
            this.readinglabel.Size = new System.Drawing.Size(720, 120);
            // 
            // finishbutton
            // 
            this.finishbutton.Text = "Finish";
            this.finishbutton.ForeColor = System.Drawing.Color.Black;
            this.finishbutton.UseVisualStyleBackColor = true;
            this.finishbutton.Location = new System.Drawing.Point(660, 440);
            this.finishbutton.Name = "finishbutton";
            this.finishbutton.Size = new System.Drawing.Size(110, 30);
            this.finishbutton.TabIndex = 0;
            this.finishbutton.Click += new System.EventHandler(this.finishbutton_Click);
            // 
            // final
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(85)))), ((int)(((byte)(85)))), ((int)(((byte)(85)))));
            this.ClientSize = new System.Drawing.Size(810, 497);
            this.ControlBox = false;
            this.Controls.Add(this.titlelabel);
            this.Controls.Add(this.readinglabel);
            this.Controls.Add(this.finishbutton);
            this.ForeColor = System.Drawing.Color.White;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "final";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "final";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Timer readingtimer;
        protected System.Windows.Forms.Label titlelabel;
        private System.Windows.Forms.Label readinglabel;
        private System.Windows.Forms.Button finishbutton;
    }
}
