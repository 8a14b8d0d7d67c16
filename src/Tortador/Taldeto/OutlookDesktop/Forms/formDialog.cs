/*
 * Shows a dialog that hosts the browser control, aimed at a settings page by default or at LoadUrl
 * if that is set before the first activation. The browser is set up once, on the first Activated
 * event. Key presses are passed on to the control. When the control signals closing, its result
 * becomes the form's DialogResult and the form closes.
 */
using System;
using System.Windows.Forms;
using Tortador.Taldeto.OutlookDesktop.Controls;

namespace Tortador.Taldeto.OutlookDesktop.Forms
{
    public partial class formDialog : Form
    {
        /// <summary>
        /// Activated fires each time the form regains focus, so this flag limits browser setup to
        /// the first time.
        /// </summary>
        private bool _isFirstActivate = true;

        public formDialog()
        {
            InitializeComponent();
            activeApp.webBrowser.ScriptErrorsSuppressed = true;
            activeApp.AppUrlBase = "https://portal.example/";
            activeApp.AppUrlSuffix = "Home/Settings";
            activeApp.DialogClosing += ActiveAppOnDialogClosing;
        }

        public string LoadUrl
        { get; set; }

        private void ActiveAppOnDialogClosing(object sender, EventArgs eventArgs)
        {
            DialogResult = activeApp.DialogResult;

            if (activeApp.DialogResult == DialogResult.OK)
            {
                MessageBox.Show("OK! " + activeApp.DialogResultValue);
            }
            Close();
        }

        private void formDialog_KeyDown(object sender, KeyEventArgs e)
        {
            activeApp.Form_KeyDown(sender, e);
        }

        private void formDialog_Activated(object sender, EventArgs e)
        {
            if (!_isFirstActivate)
            {
                return;
            }
            _isFirstActivate = false;

            if (LoadUrl != null)
            {
                activeApp.AppUrlBase = LoadUrl;
                // Cleared so the default suffix from the constructor does not stay paired with the
                // custom base.
                activeApp.AppUrlSuffix = null;
            }

            activeApp.SetupWebBrowser();
        }
    }
}
