/*
 * Exposes an object to script running in a hosted browser page so the page can control its host
 * window and exchange data with the add-in. Each instance is bound through a constructor to either
 * a standalone browser form or an Outlook side panel, together with a WindowInstanceData that
 * holds per-window values. Window calls for title, border, URL, size, opening and closing are
 * forwarded to whichever host is set. SetValue and GetValue work on the per-window data. SetState
 * and GetState use a global key-value list shared by every registered window, and SetState pushes
 * each change to all of those windows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ServiceModel;

using WelvaTra;
using Tortador.Taldeto.OutlookDesktop.Forms;


namespace Tortador.Taldeto.OutlookDesktop
{
    /// <summary>
    /// ComVisible(true) makes the public members callable over COM, which is how hosted page script
    /// reaches this object.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ClsTaldetoScriptAPI
    {
        /// <summary>
        /// Set only by the form constructor and null for a side-panel instance; most methods branch
        /// on which of the two hosts is non-null.
        /// </summary>
        FrmWelvaTra _parent;
        ADXOlForm1 _sidePanel;
        /// <summary>
        /// Read and written by SetValue and GetValue; the parameterless constructor leaves this
        /// null.
        /// </summary>
        WindowInstanceData _windowInstanceData;

        //to allow for external HTML, expose ourselves
        //when this object is initialized with a WindowInstanceData, use the current browser object
        public ClsTaldetoScriptAPI()
        {

        }

        /// <summary>
        /// Binds to a standalone browser form; _sidePanel stays null.
        /// </summary>
        public ClsTaldetoScriptAPI(FrmWelvaTra parent, WindowInstanceData windowInstanceData)
        {
            this._parent = parent;
            this._windowInstanceData = windowInstanceData;
        }

        /// <summary>
        /// Binds to a side panel; _parent stays null, so the form-only steps (WebDialogResult,
        /// Close, CenterToScreen) are skipped.
        /// </summary>
        public ClsTaldetoScriptAPI(ADXOlForm1 sidePanel, WindowInstanceData windowInstanceData)
        {
            this._sidePanel = sidePanel;
            this._windowInstanceData = windowInstanceData;
        }


        /// <summary>
        /// Lets code in this assembly read the values the page stored through SetValue.
        /// </summary>
        internal WindowInstanceData WindowData
        {
            get
            {
                return _windowInstanceData;
            }

        }

        /// <summary>
        /// Each host is checked on its own; with the constructors shown, at most one of them is
        /// set.
        /// </summary>
        public void SetWindowTitle(string title)
        {
            if (_parent != null)
            {
                _parent.BrowserChangeTitle(title);
            }

            if (_sidePanel != null)
            {
                _sidePanel.BrowserChangeTitle(title);
            }
        }

       

        /// <summary>
        /// Maps the script's integer codes 0 to 6 onto FormBorderStyle values and applies the
        /// result to the form host, or to the side panel when there is no form. Any other code,
        /// such as 9 or -1, falls back to FixedToolWindow, the same result as 5.
        /// </summary>
        public void SetFormBorderStyle(int formBorderStyle)
        {
            Form form = _parent ;
            if (_parent == null)
                form = _sidePanel;
            switch (formBorderStyle)
            {
                case 0: form.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None; break;
                case 1: form.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle; break;
                case 2: form.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D; break;
                case 3: form.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog; break;
                case 4: form.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable; break;
                case 5: form.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow; break;
                case 6: form.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow; break;
                default: form.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow; break;

            }
        }

        /// <summary>
        /// A null or empty URL is ignored; a relative URL is resolved against the configured server
        /// by GetFullUrl.
        /// </summary>
        public void ChangeUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
                return;

            string modifiedUrl = GetFullUrl(url);

            TaldetoGlobal.LogMessage(string.Format("ClsTaldetoScriptAPI.ChangeUrl() Url = {0}", modifiedUrl));
            if (_parent != null)
            {
                _parent.BrowserChangeUrl(modifiedUrl, null, null);
                _parent.Refresh();
            }

            if (_sidePanel != null)
            {
                //no need for Post-Data since it is like a rediret
                _sidePanel.BrowserChangeUrl(modifiedUrl, null, null);
                _sidePanel.Refresh();
            }
        }

        /// <summary>
        /// Stores the result on the form host before it closes. Removing the host from
        /// BrowserWindows means later SetState broadcasts skip it. Only the form host is closed
        /// here; the side panel is only deregistered.
        /// </summary>
        public void CloseWindow(bool dialogResult)
        {
            TaldetoGlobal.LogMessage(string.Format("ClsTaldetoScriptAPI.CloseWindow() DialogResult = {0}", dialogResult.ToString()));

            if (_parent != null)
                _parent.WebDialogResult = dialogResult;

            if (_parent != null && TaldetoGlobal.BrowserWindows.Contains(_parent))
                TaldetoGlobal.BrowserWindows.Remove(_parent);

            if (_sidePanel != null && TaldetoGlobal.BrowserWindows.Contains(_sidePanel))
                TaldetoGlobal.BrowserWindows.Remove(_sidePanel);

            if (_parent != null)
                _parent.Close();

            return;
        }

        /// <summary>
        /// Targets the form host, falling back to the side panel. It returns early when neither
        /// host exists or when the size already matches, so nothing is logged or changed in that
        /// case.
        /// </summary>
        public void ResizeWindow(int width, int height)
        {
            Form win = _parent;
            if (_parent == null)
                win = _sidePanel;

            if (win == null)
                return;
            if (win.Width == width && win.Height == height)
                return;

            TaldetoGlobal.LogMessage(string.Format("ClsTaldetoScriptAPI.ResizeWindow() Width = {0} Height = {1} ", width, height));
            // The window is restored to Normal first so that the new size applies to a restored
            // window rather than a maximized or minimized one.
            win.WindowState = FormWindowState.Normal;
            win.Width = width;
            win.Height = height;
            // Only the standalone form is recentred after resizing.
            if (_parent != null)
                _parent.CenterToScreen(null);
        }

        /// <summary>
        /// Creates a new browser form with its own empty WindowInstanceData. The form is added to
        /// BrowserWindows before the page loads, so it receives SetState broadcasts from the start.
        /// The URL is then resolved and the browser is started with the given size, modality and
        /// post data.
        /// </summary>
        public void OpenWindow(int width, int height, string url, bool isModal, string postData)
        {

            TaldetoGlobal.LogMessage(string.Format(@"ClsTaldetoScriptAPI.OpenWindow() Width = {0} Height = {1} Url = {2} Modal = {3} PostData = {4} ",
                width, height, url, isModal.ToString(), postData));
            //derive url relative to server
            FrmWelvaTra frmWelvaTra = new FrmWelvaTra(new WindowInstanceData());
            TaldetoGlobal.BrowserWindows.Add(frmWelvaTra);

            string modifiedUrl = GetFullUrl(url);
            TaldetoGlobal.LogMessage(string.Format(@"ClsTaldetoScriptAPI.OpenWindow() Url={0} ", modifiedUrl));
            // Placeholder title shown while the page loads.
            frmWelvaTra.Text = "MatrixPlace :: Loading...";
            frmWelvaTra.initWebBrowser(width, height, modifiedUrl, isModal, postData,null);
        }

        private string GetFullUrl(string url)
        {
            if ((url.StartsWith("http")) || url.StartsWith("https"))
            {
                return url;
            }



            string urlBase = TaldetoGlobal.Settings.UrlBase;
            if (!urlBase.StartsWith("http") && !urlBase.StartsWith("https"))
                urlBase = @"http://" + TaldetoGlobal.Settings.UrlBase;

            Uri uri = new Uri(urlBase);

            string relativeServerPath = uri.GetLeftPart(UriPartial.Authority);

            if (String.IsNullOrEmpty(relativeServerPath))
                return url;

            urlBase = relativeServerPath + url;

            return urlBase;
        }

        public void SetValue(string fieldName, object fieldValue, string fieldDataType)
        {
            if (string.IsNullOrEmpty(fieldName))
                return;

            TaldetoGlobal.LogMessage(string.Format("ClsTaldetoScriptAPI.SetValue() Key = {0} Value = {1} DataType = {2} ", fieldName, fieldValue == null ? "??null??" : fieldValue, fieldDataType));
            // A null value is logged as "??null??" and then dropped without any change.
            if (fieldValue == null)
                return;


            bool flagValue;

            //set the destination controls
            bool boolParsed = bool.TryParse(fieldValue.ToString(), out flagValue);
            // The special names set flags on the window data directly. Every other name is
            // recorded as a ClsCrmData entry in ModifiedProperties.
            if (fieldName.Equals("isAttachmentChecked", StringComparison.OrdinalIgnoreCase))
            {
                //this is a special Taldeto Global setting, we don't know what it maps to in CRM, so set it for reference
                if (boolParsed)
                    _windowInstanceData.ShouldSaveAttachmentOnProcessing = flagValue;
            }
            else if (fieldName.StartsWith("@CurrentWindow.", StringComparison.OrdinalIgnoreCase))
            {
                // Any other "@CurrentWindow." suffix is ignored.
                if (fieldName.EndsWith(".ShouldAllowExternalUrl", StringComparison.OrdinalIgnoreCase))
                {
                    if (boolParsed)
                        _windowInstanceData.ShouldAllowExternalUrl = flagValue;
                }

            }
            else
            {
                ClsCrmData crmData = new ClsCrmData();
                crmData.FieldName = fieldName;
                crmData.FieldValue = fieldValue;
                crmData.FieldDataType = fieldDataType;
                // Entries are appended, not replaced, so setting the same field twice leaves two
                // entries in call order.
                _windowInstanceData.ModifiedProperties.Add(crmData);


            }
        }

        /// <summary>
        /// Returns null for an empty name or when the lookup throws. The exception is logged
        /// instead of being passed back to the calling script.
        /// </summary>
        public object GetValue(string fieldName)
        {
            object retVal = string.Empty;

            if (string.IsNullOrEmpty(fieldName))
                return null;

            try
            {
                retVal = _windowInstanceData.GetValue(fieldName);
            }
            catch (Exception ex)
            {
                TaldetoGlobal.LogMessage(string.Format("ClsTaldetoScriptAPI.GetValue() Key = {0} Error = {1}  ", fieldName, ex.Message));
                return null;
            }

            TaldetoGlobal.LogMessage(string.Format("ClsTaldetoScriptAPI.GetValue() Key = {0} Value = {1}  ", fieldName, retVal));

            return retVal;
        }

        public void SetState(string fieldName, string fieldValue)
        {

            if (string.IsNullOrEmpty(fieldName))
                return;

            TaldetoGlobal.LogMessage(string.Format("ClsTaldetoScriptAPI.SetState() Key = {0} Value = {1}  ", fieldName, fieldValue));

            // Keys are matched case-insensitively. Find returns a default pair with a null Key
            // when nothing matches, and that null Key is the "not found" marker used below.
            KeyValuePair<string, string> oldObj = TaldetoGlobal.lstOfSetGetState.Find(x => x.Key.Equals(fieldName, StringComparison.OrdinalIgnoreCase));

            //add this value to the arraylist at the MasterCRM Level
            if (oldObj.Key == null)
                TaldetoGlobal.lstOfSetGetState.Add(new KeyValuePair<string, string>(fieldName, fieldValue));
            else
            {

                // Remove followed by Add replaces the value and moves the entry to the end of the
                // list.
                TaldetoGlobal.lstOfSetGetState.Remove(oldObj);
                TaldetoGlobal.lstOfSetGetState.Add(new KeyValuePair<string, string>(fieldName, fieldValue));

            }

            //Go through all the Browser windows and fire the trigger on those windows to change the relevant controls.
            if (TaldetoGlobal.BrowserWindows.Count > 0)
            {
                // Every registered window is notified, including the caller's own, with the new
                // value and the previous value (an empty string if there was none). Errors are
                // logged per window, so one failing window does not stop the others from being
                // notified.
                foreach (object obj in TaldetoGlobal.BrowserWindows)
                {

                    try
                    {

                        if (obj is FrmWelvaTra)
                            ((FrmWelvaTra)obj).ChangeState(fieldName, fieldValue, oldObj.Key == null ? "" : oldObj.Value);

                        if (obj is ADXOlForm1)
                            ((ADXOlForm1)obj).ChangeState(fieldName, fieldValue, oldObj.Key == null ? "" : oldObj.Value);

                    }
                    catch (Exception ex)
                    {
                        TaldetoGlobal.logger.Error(ex);
                    }


                }
            }

        }

        public object GetState(string fieldName)
        {
            //we only allow a few special field names to be accessed via script for security

            string retVal = null;

            if (string.IsNullOrEmpty(fieldName))
                return retVal;

            TaldetoGlobal.LogMessage(string.Format("ClsTaldetoScriptAPI.SetState() Key = {0}", fieldName));
            if (fieldName.StartsWith("@Taldeto"))
            {
                //let our script access values from the Web.Config
                if ((fieldName.StartsWith("@Taldeto.SyncConfig.")))
                {
                    //format: @Taldeto.SyncConfig.Category.Key 
                    string wildcardCategoryKey = fieldName.Substring("@Taldeto.SyncConfig".Length + 1);

                    // The name is rejected when there is no dot or when the category would be
                    // empty.
                    if (wildcardCategoryKey.IndexOf('.') <= 0)
                        return retVal;

                    string configCategory = wildcardCategoryKey.Substring(0, wildcardCategoryKey.IndexOf('.'));

                    if ((wildcardCategoryKey.IndexOf('.') + 1) > wildcardCategoryKey.Length)
                        return retVal;

                    //format the fieldName as the configKey
                    fieldName = wildcardCategoryKey.Substring(wildcardCategoryKey.IndexOf('.') + 1);

                    // On a miss, the global configuration is reloaded once and the lookup is
                    // retried; the result can still be null.
                    retVal = TaldetoGlobal.GetValueFromTaldetoConfigurationDictionary(configCategory, fieldName);

                    //let's do a refresh in case our dictionary is empty or stale
                    if (retVal == null)
                        TaldetoGlobal.TaldetoGlobalInit();

                    //fetch our value again
                    retVal = TaldetoGlobal.GetValueFromTaldetoConfigurationDictionary(configCategory, fieldName);
                }

            }
            else if (fieldName.StartsWith("@Session"))
            {
                // Only this exact, case-sensitive name is supported; other "@Session" names return
                // null.
                if (string.Equals(fieldName, "@Session.CurrentUser.EmailAddress"))
                {

                    retVal = TaldetoGlobal.GetCurrentUserEmailAddress();
                }



            }
            else
            {
                // Uses the same case-insensitive match as SetState.
                KeyValuePair<string, string> kp = TaldetoGlobal.lstOfSetGetState.Find(x => x.Key.Equals(fieldName, StringComparison.OrdinalIgnoreCase));
                if (kp.Key != null)
                    retVal = kp.Value;
            }

            return retVal;
        }
    }

    /// <summary>
    /// Describes the same field name, value and data type triple that SetValue fills in on
    /// ClsCrmData.
    /// </summary>
    public interface ICrmData
    {
        string FieldName { get; set; }
        object FieldValue { get; set; }

        string FieldDataType { get; set; }

    }
}
