using Tortador.Taldeto.OutlookDesktop.Controls;

namespace Tortador.Taldeto.OutlookDesktop.Forms
{
    using System;
    
    
    [System.Runtime.InteropServices.ComVisible(false)]
    public partial class formDialog : System.Windows.Forms.Form {
        
        private System.ComponentModel.IContainer components;
        
        private ActiveBrowser activeApp;

        public string UrlBase;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(formDialog));
            this.activeApp = new Tortador.Taldeto.OutlookDesktop.Controls.ActiveBrowser();
            this.SuspendLayout();
            // 
            // activeApp
            // 
            this.activeApp.AppUrlBase = null;
            this.activeApp.AppUrlSuffix = null;
            this.activeApp.Dock = System.Windows.Forms.DockStyle.Fill;
            this.activeApp.Location = new System.Drawing.Point(0, 0);
            this.activeApp.Name = "activeApp";
            this.activeApp.PreloadUrl = true;
            this.activeApp.Size = new System.Drawing.Size(584, 646);
            this.activeApp.TabIndex = 0;
            // 
            // formDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(584, 646);
            this.Controls.Add(this.activeApp);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "formDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "DaldeTia :: Settings";
            this.Activated += new System.EventHandler(this.formDialog_Activated);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.formDialog_KeyDown);
            this.ResumeLayout(false);

        }
    }
}
