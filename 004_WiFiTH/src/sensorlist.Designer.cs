namespace WiFi_TH
{
    partial class sensorlist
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
            this.refreshtimer = new System.Windows.Forms.Timer(this.components);
            this.titlelabel = new System.Windows.Forms.Label();
            this.sensorview = new System.Windows.Forms.ListView();
            this.statuslabel = new System.Windows.Forms.Label();
            this.changebutton = new System.Windows.Forms.Button();
            this.exportbutton = new System.Windows.Forms.Button();
            this.resetbutton = new System.Windows.Forms.Button();
            this.closebutton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // refreshtimer
            // 
            this.refreshtimer.Interval = 5000;
            this.refreshtimer.Tick += new System.EventHandler(this.refreshtimer_Tick);
            // 
            // titlelabel
            // 
            this.titlelabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F);
            this.titlelabel.Text = "Sensors";
            this.titlelabel.Location = new System.Drawing.Point(40, 30);
            this.titlelabel.Name = "titlelabel";
            this.titlelabel.Size = new System.Drawing.Size(700, 30);
            // 
            // sensorview
            // 
            this.sensorview.ForeColor = System.Drawing.Color.Black;
            this.sensorview.FullRowSelect = true;
            this.sensorview.HideSelection = false;
            this.sensorview.MultiSelect = false;
            this.sensorview.View = System.Windows.Forms.View.Details;
            this.sensorview.Location = new System.Drawing.Point(40, 80);
            this.sensorview.Name = "sensorview";
            this.sensorview.Size = new System.Drawing.Size(730, 280);
            this.sensorview.TabIndex = 0;
            // 
            // statuslabel
            // 
            this.statuslabel.ForeColor = System.Drawing.Color.Yellow;
            this.statuslabel.Location = new System.Drawing.Point(40, 370);
            this.statuslabel.Name = "statuslabel";
            this.statuslabel.Size = new System.Drawing.Size(720, 60);
            // 
            // changebutton
            // 
            this.changebutton.Text = "Change settings";
            this.changebutton.ForeColor = System.Drawing.Color.Black;
            this.changebutton.UseVisualStyleBackColor = true;
            this.changebutton.Location = new System.Drawing.Point(40, 440);
            this.changebutton.Name = "changebutton";
            this.changebutton.Size = new System.Drawing.Size(130, 30);
            this.changebutton.TabIndex = 1;
            this.changebutton.Click += new System.EventHandler(this.changebutton_Click);
            // 
            // exportbutton
            // 
            this.exportbutton.Text = "Export data";
            this.exportbutton.ForeColor = System.Drawing.Color.Black;
            this.exportbutton.UseVisualStyleBackColor = true;
            this.exportbutton.Location = new System.Drawing.Point(180, 440);
            this.exportbutton.Name = "exportbutton";
            this.exportbutton.Size = new System.Drawing.Size(130, 30);
            this.exportbutton.TabIndex = 2;
            this.exportbutton.Click += new System.EventHandler(this.exportbutton_Click);
            // 
            // resetbutton
            // 
            this.resetbutton.Text = "Clear alarm";
            this.resetbutton.ForeColor = System.Drawing.Color.Black;
            this.resetbutton.UseVisualStyleBackColor = true;
            this.resetbutton.Location = new System.Drawing.Point(320, 440);
            this.resetbutton.Name = "resetbutton";
            this.resetbutton.Size = new System.Drawing.Size(130, 30);
            this.resetbutton.TabIndex = 3;
            this.resetbutton.Click += new System.EventHandler(this.resetbutton_Click);
            // 
            // closebutton
            // 
            this.closebutton.Text = "Close";
            this.closebutton.ForeColor = System.Drawing.Color.Black;
            this.closebutton.UseVisualStyleBackColor = true;
            this.closebutton.Location = new System.Drawing.Point(660, 440);
            this.closebutton.Name = "closebutton";
            this.closebutton.Size = new System.Drawing.Size(110, 30);
            this.closebutton.TabIndex = 4;
            this.closebutton.Click += new System.EventHandler(this.closebutton_Click);
            // 
            // sensorlist
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(85)))), ((int)(((byte)(85)))), ((int)(((byte)(85)))));
            this.ClientSize = new System.Drawing.Size(810, 497);
            this.ControlBox = false;
            this.Controls.Add(this.titlelabel);
            this.Controls.Add(this.sensorview);
            this.Controls.Add(this.statuslabel);
            this.Controls.Add(this.changebutton);
            this.Controls.Add(this.exportbutton);
            this.Controls.Add(this.resetbutton);
            this.Controls.Add(this.closebutton);
            this.ForeColor = System.Drawing.Color.White;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "sensorlist";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "sensorlist";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Timer refreshtimer;
        private System.Windows.Forms.Label titlelabel;
        private System.Windows.Forms.ListView sensorview;
        private System.Windows.Forms.Label statuslabel;
        private System.Windows.Forms.Button changebutton;
        private System.Windows.Forms.Button exportbutton;
        private System.Windows.Forms.Button resetbutton;
        private System.Windows.Forms.Button closebutton;
    }
}
