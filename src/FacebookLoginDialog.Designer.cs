namespace BackgroundSwitcher
{
    partial class FacebookLoginDialog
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
            this.web = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // web
            // 
            this.web.Dock = System.Windows.Forms.DockStyle.Fill;
            this.web.Location = new System.Drawing.Point(0, 0);
            this.web.MinimumSize = new System.Drawing.Size(20, 20);
            this.web.Name = "web";
            this.web.Size = new System.Drawing.Size(613, 425);
            this.web.TabIndex = 0;
            // 
            // FacebookLoginDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(613, 425);
            this.Controls.Add(this.web);
            this.Name = "FacebookLoginDialog";
            this.ShowInTaskbar = false;
            this.Text = "###";
            this.Load += new System.EventHandler(this.FacebookLoginDialog_Load);
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.WebBrowser web;
    }
}
