/*
 * Shows a fixed-size dialog holding an embedded browser control that loads a tracking page and
 * closes when that control reports it is done. The constructor sets default address parts. The
 * first activation can replace them with LoadUrl before starting the browser. The control's
 * closing event copies its result onto the form.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Windows.Forms;

#endregion

namespace Tortador.Taldeto.OutlookDesktop.Forms
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class formTrack : Form
    {
        /// <summary>
        /// Makes formTrack_Activated set up the browser only on the first activation, not each time
        /// the dialog regains focus.
        /// </summary>
        private bool _isFirstActivate = true;
        private IContainer components;
        private Tortador.Taldeto.OutlookDesktop.Controls.ActiveBrowser activeApp;
        public string UrlBase;

        public formTrack()
        {
            InitializeComponent();
            activeApp.webBrowser.ScriptErrorsSuppressed = true;
            activeApp.AppUrlBase = "https://crm-host.example/";
            activeApp.AppUrlSuffix = "Areas/Track/Track/";
            activeApp.DialogClosing += ActiveAppOnDialogClosing;
        }

        /// <summary>
        /// If set before the form is first activated, this value becomes the base address in place
        /// of the defaults from the constructor.
        /// </summary>
        public string LoadUrl { get; set; }

        private void ActiveAppOnDialogClosing(Object sender, EventArgs eventArgs)
        {
            // Copying the control's result lets a caller of ShowDialog read the outcome after
            // Close.
            DialogResult = activeApp.DialogResult;
            if (activeApp.DialogResult == DialogResult.OK)
            {
                MessageBox.Show("OK! " + activeApp.DialogResultValue);
            }

            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof (formTrack));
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
            this.activeApp.Size = new System.Drawing.Size(714, 306);
            this.activeApp.TabIndex = 0;
            // 
            // formTrack
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(714, 306);
            this.Controls.Add(this.activeApp);
            this.Icon = ((System.Drawing.Icon) (resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "formTrack";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "WelvaTra :: Track in CRM";
            this.Activated += new System.EventHandler(this.formTrack_Activated);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.formTrack_KeyDown);
            this.ResumeLayout(false);
        }

        private void formTrack_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview is true, so the form receives keys before its child controls and passes
            // them to the browser control.
            activeApp.Form_KeyDown(sender, e);
        }

        private void formTrack_Activated(object sender, EventArgs e)
        {
            if (!_isFirstActivate)
                return;

            _isFirstActivate = false;

            if (LoadUrl != null)
            {
                activeApp.AppUrlBase = LoadUrl;
                activeApp.AppUrlSuffix = null;
            }
            // Setup runs only after the address is settled, so setting LoadUrl after the first
            // activation has no effect.
            activeApp.SetupWebBrowser();
        }
    }
}
