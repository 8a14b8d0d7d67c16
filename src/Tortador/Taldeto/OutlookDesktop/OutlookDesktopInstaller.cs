/*
 * Runs during Install to make the user close every running Outlook process, then checks that
 * Outlook's COM class is registered before handing over to the base installer. Either failure
 * stops the install with an InstallException.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.Configuration.Install;

namespace Tortador.Taldeto.OutlookDesktop
{
    [RunInstaller(true)]
    public class OutlookDesktopInstaller : Installer
    {
        private IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }

        public OutlookDesktopInstaller()
        {
            InitializeComponent();
        }

        protected override void OnBeforeInstall(IDictionary savedState)
        {
            base.OnBeforeInstall(savedState);
        }

        #region Under Elevation

        /// <summary>
        /// Check if there is a zombie outlook left running
        /// </summary>
        public override void Install(IDictionary stateSaver)
        {
            // Each pass shows the prompt while Outlook is running. Retry checks again, while
            // Cancel leaves the loop with Outlook still running, so the check below throws.
            do
            {
                if (IsOutlookRunning())
                {
                    if (
                        MessageBox.Show("You must close Outlook before continuing", "Please Close Outlook",
                                        MessageBoxButtons.RetryCancel) == DialogResult.Cancel)
                        break;
                }
            } while (IsOutlookRunning());

            if (IsOutlookRunning())
            {
                throw new InstallException("Install cannot continue if Outlook is running.");
            }

            // GetTypeFromProgID returns null when the ProgID is not registered, and that result is
            // treated as Outlook being absent.
            Type outlookType = Type.GetTypeFromProgID("Outlook.Application");
            if (outlookType == null)
            {
                throw new InstallException("Outlook Not Installed!  Install cannot continue.");
            }
            base.Install(stateSaver);
            return;
        }

        /// <summary>
        /// Is there an Outlook.exe running
        /// </summary>
        private bool IsOutlookRunning()
        {
            foreach (Process process in Process.GetProcesses())
            {
                // Process names are compared case-insensitively, so "outlook" and "Outlook" match
                // as well.
                if (string.Compare(process.ProcessName, "OUTLOOK", true) == 0)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion // Under Elevation
    }
}
