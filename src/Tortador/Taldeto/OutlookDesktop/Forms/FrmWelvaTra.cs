/*
 * Hosts an ActiveBrowser control in a form that opens over the active Outlook window, either modal
 * or modeless, and lets both page script and add-in code drive it. The constructor configures the
 * browser and attaches a ClsTaldetoScriptAPI object for page script, so initWebBrowser is called
 * after construction. initWebBrowser navigates, sizes the form, resolves an Outlook window handle
 * to use as owner and for centering, then shows the form. ChangeState pushes field changes into
 * the page through WF.onStateChanged, and closing removes the form from
 * TaldetoGlobal.BrowserWindows.
 */
using System;
using System.Drawing;
using System.Web;
using System.Windows.Forms;

using Microsoft.Office.Interop.Outlook;

using Tortador.Taldeto.Sdk.Utility;
using WelvaTra;
using Tortador.Taldeto.OutlookDesktop.Controls;

namespace Tortador.Taldeto.OutlookDesktop.Forms
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public partial class FrmWelvaTra : Form
    {
        private Microsoft.Office.Interop.Outlook.Explorer _exp;

        /// <summary>
        /// Read from AddinModule.CurrentInstance on each access rather than stored.
        /// </summary>
        private Microsoft.Office.Interop.Outlook._Application _app
        {
            get
            {
                return AddinModule.CurrentInstance.OutlookApp;
            }
        }
        
        internal FrmWelvaTra(WindowInstanceData windowData)
        {
            InitializeComponent();

            // These settings run after InitializeComponent, so PreloadUrl false overrides the
            // designer value of true before SetupWebBrowser is called.
            activeBrowser1.webBrowser.ScriptErrorsSuppressed = true;
            activeBrowser1.PreloadUrl = false;
            activeBrowser1.SetupWebBrowser();
            
            
            _exp = _app.ActiveExplorer();

            WindowData = windowData;
            
            // The script object gets this form and the window data, so page script can call back
            // into this form.
            activeBrowser1.SetObjectForScripting(new ClsTaldetoScriptAPI(this, windowData));
            
        }

        internal WindowInstanceData WindowData { get; set; }
        
        internal bool WebDialogResult { get; set; }

        /// <summary>
        /// Navigation starts before the form is sized or shown. The width and height are applied to
        /// both the browser and the form, and with isModal true this call blocks until the form
        /// closes.
        /// </summary>
        public void initWebBrowser(Int32 width, Int32 height, String url, Boolean isModal, String postData = null, String header = null)
        {
            BrowserChangeUrl(url, postData, header);
            activeBrowser1.Width = width;
            activeBrowser1.Height = height;
            Height = height;
            Width = width;

            WindowState = FormWindowState.Normal;
            StartPosition = FormStartPosition.CenterParent;

            // An open inspector is preferred over the active window. Any failure is swallowed and
            // leaves hWnd at zero, so the form is still shown with a wrapper around a zero handle
            // and is not centered here.
            IntPtr hWnd = IntPtr.Zero;
            try
            {
                object windowsHndl = AddinModule.CurrentInstance.OutlookApp.ActiveInspector();
                if (windowsHndl == null)
                    windowsHndl = AddinModule.CurrentInstance.OutlookApp.ActiveWindow();
                hWnd = AddinModule.CurrentInstance.GetOutlookWindowHandle(windowsHndl);
                TaldetoGlobal.LogMessage(String.Format("ClsTaldetoScriptAPI.OpenWindow().initWebBrowser inspector={0} windowsHndl={1}", windowsHndl != null, hWnd));
            }
            catch
            {
            }

            WindowWrapper owner = new WindowWrapper(hWnd);
            if (hWnd != IntPtr.Zero)
            {
                CenterToScreen(Screen.FromHandle(hWnd));
            }

            if (isModal)
            {
                ShowDialog(owner);
            }
            else
            {
                Show(owner);
            }
        }

        public void BrowserChangeUrl(String url, String postData = null, String header = null)
        {
            activeBrowser1.GoToUrl(url, postData, header);
        }

        /// <summary>
        /// The screen is chosen in this order: the argument, then Parent's screen, then Owner's
        /// screen, then the screen of the active Outlook inspector or window. That last lookup is
        /// not inside a try, so a failure there reaches the caller.
        /// </summary>
        internal void CenterToScreen(Screen screen = null)
        {
            if (screen == null && Parent != null)
                screen = Screen.FromControl(Parent);

            if (screen == null && Owner != null)
                screen = Screen.FromControl(Owner);

            if (screen == null)
            {
                object windowsHndl = AddinModule.CurrentInstance.OutlookApp.ActiveInspector();
                if (windowsHndl == null)
                    windowsHndl = AddinModule.CurrentInstance.OutlookApp.ActiveWindow();
                IntPtr hWnd = AddinModule.CurrentInstance.GetOutlookWindowHandle(windowsHndl);
                screen = Screen.FromHandle(hWnd);
            }

            if (screen == null)
                return;

            try
            {
                Rectangle workingArea = screen.WorkingArea;
                Point newPoint = new Point();
                // For example, with a working area at X=0 and width 1920 and a form width of 584,
                // X = max(0, (1920-584)/2) = 668. A 2000-wide form gives -40, which Max clamps to
                // 0, so the left edge stays on screen.
                newPoint.X = Math.Max(workingArea.X, workingArea.X + (workingArea.Width - Width) / 2);
                newPoint.Y = Math.Max(workingArea.Y, workingArea.Y + (workingArea.Height - Height) / 2);

                Location = newPoint;

                TaldetoGlobal.LogMessage(String.Format("ClsTaldetoScriptAPI.OpenWindow().CenterToScreen x,y={0},{1} size={2},{3} workingArea={4},{5} screen={6}", Location.X, Location.Y, Width, Height, workingArea.Width, workingArea.Height, screen.DeviceName));
            }
            catch
            {
            }
        }

        public void ChangeState(String fieldName, String fieldValue, String oldValue)
        {
            // Each value is JavaScript-string-encoded so that quotes in it stay inside the
            // single-quoted literals, giving for example WF.onStateChanged('status', 'done',
            // 'open').
            String[] elements = new String[] { " " + "WF.onStateChanged" + "('" + HttpUtility.JavaScriptStringEncode(fieldName) + "', '" + HttpUtility.JavaScriptStringEncode(fieldValue) + "', '" + HttpUtility.JavaScriptStringEncode(oldValue) + "') " };
            activeBrowser1.InvokeDocumentScript(elements);
        }

        private void FrmWelvaTra_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The form is removed from the list of open browser windows only if it was registered
            // there.
            if (TaldetoGlobal.BrowserWindows.Contains(this))
            {
                TaldetoGlobal.BrowserWindows.Remove(this);
            }
            Visible = false;
        }

        private void FrmWelvaTra_ResizeBegin(object sender, EventArgs e)
        {
        }

        private void FrmWelvaTra_ResizeEnd(object sender, EventArgs e)
        {
        }

        private void FrmWelvaTra_Resize(object sender, EventArgs e)
        {
        }

        private void FrmWelvaTra_VisibleChanged(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// btnClose is hidden but is the form's CancelButton, so pressing Escape runs this handler
        /// and closes the form.
        /// </summary>
        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void activeBrowser1_VisibleChanged(object sender, EventArgs e)
        {
        
        }

        /// <summary>
        /// Replaces the designer caption "MatrixPlace :: Loading...".
        /// </summary>
        public void BrowserChangeTitle(String title)
        {
            Text = title;
        }
    }
}
