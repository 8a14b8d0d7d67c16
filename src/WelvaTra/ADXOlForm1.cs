/*
 * Shows a sidebar web page in an Outlook side panel for the item currently selected in the
 * explorer. Activation, selection changes and visibility changes all lead to
 * LoadContactBySelection. That method takes the first selected item, wraps it in a
 * WindowInstanceData for the page's scripting object, form-encodes the key/value pairs that
 * ItemRecipientHelper returns, and posts them to the sidebar URL. The _isActive flag gates all
 * navigation, and a non-blocking Monitor lock on the form stops loads from overlapping.
 * ChangeState pushes workflow state changes into the loaded page's script.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Security.Permissions;
using System.Threading;
using System.Windows.Forms;
using AddinExpress.OL;
using Tortador.Library.Utility;
using Tortador.Taldeto.OutlookDesktop;
using Tortador.Taldeto.OutlookDesktop.Controls;
using Tortador.Taldeto.OutlookDesktop.Library;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace WelvaTra
{
    public partial class ADXOlForm1 : ADXOlForm
    {
        /// <summary>
        /// Holds designer components and is released in Dispose only when disposing is true.
        /// </summary>
        private IContainer components;
        private ActiveBrowser activeBrowser1;
        /// <summary>
        /// Set true in Activated and false in Deactivate. While it is false, the selection and
        /// visibility handlers return early and BrowserChangeUrl ignores every request.
        /// </summary>
        private bool _isActive;
        /// <summary>
        /// Makes the home-page fallback in Activated run at most once, because nothing in this
        /// class resets it.
        /// </summary>
        private bool _wasActivated;
        private string lastContact = "";

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        public ADXOlForm1()
        {
            InitializeComponent();

            // The scripting object starts with an empty WindowInstanceData so the page has an
            // object before any item is loaded. LoadContactBySelection replaces it on each load.
            activeBrowser1.PreloadUrl = false;
            activeBrowser1.SetupWebBrowser();

            activeBrowser1.SetObjectForScripting(
                new ClsTaldetoScriptAPI(this,
                                     new WindowInstanceData()));
        }
        private void ADXOlForm1_Activated(object sender, EventArgs e)
        {
            // The Contains check keeps repeated activations from adding this form to the global
            // list more than once.
            if (!TaldetoGlobal.BrowserWindows.Contains(this))
            TaldetoGlobal.BrowserWindows.Add(this);

            // This must come before LoadContactBySelection, because BrowserChangeUrl does nothing
            // while the form is inactive.
            _isActive = true;

            var hasUpdated = LoadContactBySelection();
            // Falls back to the base URL only on the first activation with nothing to load. Later
            // activations without a loadable item keep whatever page is showing.
            if (!hasUpdated && !_wasActivated)
            {
                TaldetoGlobal.LogMessage("SidePanel.Form_Activate - Nothing to load - default to home");

                activeBrowser1.AppUrlBase = TaldetoGlobal.Settings.UrlBase;
                BrowserChangeUrl(activeBrowser1.AppUrlBase);

                _wasActivated = true;
            }
        }
        private void ADXOlForm1_Deactivate(object sender, EventArgs e)
        {
            _isActive = false;
        }
        /// <summary>
        /// When the form is inactive the request is dropped with only a log line, and callers get
        /// no signal that it was skipped.
        /// </summary>
        public void BrowserChangeUrl(string url, string postData = null, string header = null)
        {
            if (!_isActive)
            {
                TaldetoGlobal.LogMessage("SidePanel.BrowserChangeUrl INACTIVE");
                return;
            }
            activeBrowser1.GoToUrl(url, postData, header);
        }
        private void ADXOlForm1_ADXSelectionChange()
        {
            try
            {
                if (!_isActive)
                {
                    TaldetoGlobal.LogMessage("SidePanel.SelectionChange INACTIVE");
                    return;
                }
                // Errors from the item or its recipients are logged and swallowed here, so
                // Outlook's event keeps running.
                LoadContactBySelection();
            }
            catch (Exception err)
            {
                // some outlook objects don't have latestemailsenders/adhoc recipients (meeting items, etc)
                TaldetoGlobal.LogMessage("SidePanel.SelectionChange ERROR - " + err.Message);
            }
        }
        private void ADXOlForm1_VisibleChanged(object sender, EventArgs e)
        {
            try
            {
                if (!_isActive)
                {
                    TaldetoGlobal.LogMessage("SidePanel.VisibleChanged INACTIVE");
                    return;
                }
                LoadContactBySelection();
            }
            catch (Exception err)
            {
                // some outlook objects don't have latestemailsenders/adhoc recipients (meeting items, etc)
                TaldetoGlobal.LogMessage("SidePanel.VisibleChanged ERROR - " + err.Message);
            }
        }
        private void ADXOlForm1_ADXBeforeFormShow()
        {

        }
        private void ADXOlForm1_RegionChanged(object sender, EventArgs e)
        {

        }
        const string UrlHomeSuffix = "Home/GetSidebar";
        const string UrlLookupPathSuffixFormat = "Home/GetSidebar?";
        /// <summary>
        /// Returns false with no navigation when there is no explorer or browser, another load
        /// holds the lock, the selection is empty or unreadable, no email pairs are found, or the
        /// URL is invalid. Otherwise it requests navigation and returns true.
        /// </summary>
        private bool LoadContactBySelection()
        {
            var explorerObj = ExplorerObj as Outlook.Explorer;
            if (explorerObj == null)
                return false;

            if (activeBrowser1 == null)
                return false;

            // A zero timeout makes a busy lock fail at once instead of blocking the UI thread.
            // Monitor is reentrant, so a nested call on the same thread still gets in.
            if (!Monitor.TryEnter(this, 0))
            {
                TaldetoGlobal.LogMessage("SidePanel.LoadContactBySelection Already Loading");
                return false;
            }

            try
            {
                Outlook.Selection selection = null;
                object selectedItem = null;
                try
                {
                    selection = explorerObj.Selection;
                    if (selection == null || selection.Count <= 0)
                        return false;

                    // Outlook collections are 1-based, so this is the first selected item, and any
                    // other selected items are ignored.
                    selectedItem = selection[1];
                }
                catch
                {
                    return false;
                }

                TaldetoGlobal.App.ActiveExplorer();

                // Update object for scripting so we have the item in the script

                try
                {
                    // If the item is none of the five checked types, saveDataObj stays null and
                    // the scripting object is built with null data.
                    WindowInstanceData saveDataObj = null;
                    if (selectedItem is Outlook.MeetingItem)
                    {
                        saveDataObj = new WindowInstanceData((Outlook.MeetingItem)selectedItem);
                    }

                    if (selectedItem is Outlook.AppointmentItem)
                    {
                        saveDataObj = new WindowInstanceData((Outlook.AppointmentItem)selectedItem);
                    }

                    if (selectedItem is Outlook.MailItem)
                    {
                        saveDataObj = new WindowInstanceData((Outlook.MailItem)selectedItem);
                    }

                    if (selectedItem is Outlook.ContactItem)
                    {
                        saveDataObj = new WindowInstanceData((Outlook.ContactItem)selectedItem);
                    }

                    if (selectedItem is Outlook.TaskItem)
                    {
                        saveDataObj = new WindowInstanceData((Outlook.TaskItem)selectedItem);
                    }

                    activeBrowser1.SetObjectForScripting(
                        new ClsTaldetoScriptAPI(this, saveDataObj));

                }
                catch (Exception ex)
                {
                    // A failure here is only logged, and the email lookup and navigation still go
                    // ahead.
                    TaldetoGlobal.logger.Error(ex);
                }

                // Get office email
                var helper = new ItemRecipientHelper();
                helper.ExcludedDomains = TaldetoGlobal.Settings.ExcludedDomain;

                // Each pair's Key becomes a form field name, and the pair keyed "email" is read
                // below.
                StringPairList emailAddresses = helper.GetEmailAddressesForItem(selectedItem);
                if (emailAddresses == null || emailAddresses.Count == 0)
                    return false;

                var emailUrlPair = emailAddresses.Find(sp => sp.Key == "email");
                // officeEmail is used only in the two log messages, not in the request.
                string officeEmail = (emailUrlPair == null) ? null : emailUrlPair.Value;
                TaldetoGlobal.LogMessage("SidePanel.LoadUrl.Pre Email: " + officeEmail);

                string postData = string.Empty;
                // Joins the pairs into a form body, URL-encoding the values but not the keys. For
                // example, pairs ("email","x y") and ("k","1&2") give "email=x+y&k=1%262".
                foreach (var pair in emailAddresses)
                {
                    if (postData.Length > 0) postData += "&";
                    postData += pair.Key + "=" + System.Web.HttpUtility.UrlEncode(pair.Value);
                }

                // encode and send
                var url = TaldetoGlobal.Settings.UrlBase +
                          string.Format(UrlLookupPathSuffixFormat);
                Uri urlObj;
                // A malformed UrlBase setting ends the load with false before any navigation.
                if (!Uri.TryCreate(url, UriKind.Absolute, out urlObj))
                {
                    return false;
                }

                BrowserChangeUrl(urlObj.ToString(), postData);

                TaldetoGlobal.LogMessage("SidePanel.LoadUrl.Post Email: " + officeEmail);

                if (selection != null)
                {
                    // Releases the COM reference to the selection once navigation has been
                    // requested.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(selection);
                    selection = null;
                }
            }
            finally
            {
                // Runs on every exit from the try block, including the early returns, so a later
                // load can take the lock.
                Monitor.Exit(this);
            }

            return true;
        }
        /// <summary>
        /// Notify the page script of a workflow state change
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="fieldValue"></param>
        /// <param name="oldValue"></param>
        public void ChangeState(string fieldName, string fieldValue, string oldValue)
        {
            // Builds a single script call of the form WF.onStateChanged('name', 'new', 'old').
            // JavaScriptStringEncode escapes quotes and control characters so each value stays
            // inside its single-quoted literal.
            string[] args = {
                            string.Format(" {0}('{1}', '{2}', '{3}') ",
                            "WF.onStateChanged",
                            System.Web.HttpUtility.JavaScriptStringEncode(fieldName),
                            System.Web.HttpUtility.JavaScriptStringEncode(fieldValue),
                            System.Web.HttpUtility.JavaScriptStringEncode(oldValue)
                            )
                        };
            activeBrowser1.InvokeDocumentScript(args);
        }

        private void ADXOlForm1_ADXAfterFormHide(object sender, ADXOlForm.ADXAfterFormHideEventArgs e)
        {
        }
        public void BrowserChangeTitle(string title)
        {
            // Sets the panel form's caption to the given title.
            Text = title;
        }
    }
}
