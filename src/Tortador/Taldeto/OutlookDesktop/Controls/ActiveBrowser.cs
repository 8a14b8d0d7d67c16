/*
 * Hosts an embedded browser in a WinForms user control that loads a service site from a base
 * address and steers every navigation it attempts. Call SetupWebBrowser once after construction:
 * it reads settings, wires the browser events and optionally navigates; GoToUrl then drives each
 * load. Navigation events cancel unwanted schemes, new windows and foreign hosts and record an
 * error status. DocumentCompleted reads that status to show either the page or a retry overlay.
 * Page buttons report a dialog result through DialogClosing. Two context-menu commands rewrite the
 * base address in the registry.
 */
namespace Tortador.Taldeto.OutlookDesktop.Controls
{
	using System;
	using System.Windows.Forms;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Globalization;
	using System.Text;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Collections;
	using System.Runtime.InteropServices;
	using System.Security.Principal;
	using log4net;
	using Microsoft.Win32;
	using Tortador.Library.Ui;
	using Tortador.Library.Utility;
	using Tortador.Taldeto.OutlookDesktop.Library;
	using Tortador.Ui;

	/// <summary>
	///   Active Browser User Control
	/// </summary>
	[ComVisible(false)]
	public class ActiveBrowser : UserControl
	{
		/// <summary>
		/// Key and value names under HKEY_CURRENT_USER; only the BaseUrl value is written, by the
		/// two address-change handlers.
		/// </summary>
		private const string TortadorInstallRootRegKeyName             = @"Software\Tortador";
		private const string TortadorInstallRootRegValueBaseUrl        = "BaseUrl";
		private const string TortadorInstallRootRegValueExcludedDomains    = "ExcludedDomainsList";
		private const string TortadorInstallRootRegValueLoggingLevel   = "LoggingLevel";
		private const string TortadorInstallRootRegValueAllowScriptErrors = "AllowScriptErrors";

		private const string DefaultTitle = "MatrixPlace";

		/// <summary>
		/// Base address every navigation is compared against; null until AppUrlBase or
		/// SetupWebBrowser assigns it.
		/// </summary>
		private string       _urlBase            = default;
		private List<string> _excludedDomain     = new List<string>();
		private string       _loggingLevel       = string.Empty;
		private bool         _allowScriptingErrors;
		private bool         _hasInitialized;
		/// <summary>
		/// Starts at 0, which IsInErrorState counts as an error, so title changes are skipped until
		/// GoToUrl resets the status to 200.
		/// </summary>
		private int          _errorStatusCode;
		/// <summary>
		/// Kept so Dispose can unsubscribe the same delegate instance from the global settings.
		/// </summary>
		private EventHandler _onChangedSettingUrlBase;

		private IContainer components;
		private Panel panelConnectionFailed;
		private Panel panel3;
		private GrowLabel lblErrorDescription;
		private GrowLabel lblErrorMessage;
		private Panel panel2;
		private TableLayoutPanel tableLayoutPanel1;
		private Button btnRetry;
		private Panel panelConnectionError;
		private Label labelConnectionError;
		private Panel panelInitialize;
		private Panel panel5;
		private Label label3;
		private Panel panelLoading;
		private Panel panel4;
		private Label label2;
		private TextBox textNavigateUrl;
		private ComboBox lstLogger;
		internal ExtendedWebBrowser webBrowser;
		private ContextMenuStrip toolStripMenuItemChangeAddress;
		private ToolStripMenuItem toolStripMenuItemChangeAddressToolStripMenuItem;

		/// <summary>
		/// 
		/// </summary>
		public ActiveBrowser()
		{
			this.InitializeComponent();
			
			// The "Loading, please wait." overlay stays up until the first completed document that
			// is not in error.
			panelInitialize.Visible = true;

			this.Text = DefaultTitle;
			
			this.PreloadUrl = true;
		}
		
		/// <summary>
		/// Read only inside SetupWebBrowser, so it must be set before that call to have effect.
		/// </summary>
		public bool PreloadUrl { get; set; }

		public void SetupWebBrowser()
		{
			if (_hasInitialized)
				return;
				
			// Double-checked: the unlocked test above skips the lock after setup, and this second
			// test stops a concurrent caller from wiring the events twice.
			lock (this)
			{
				if (_hasInitialized)
					return;
				
				// A base the owning form set (formDialog, formTrack, LoadUrl) is kept.
				this._urlBase = this._urlBase ?? TaldetoGlobal.Settings.UrlBase;

				// The handler swallows every exception so a failing navigation never propagates
				// back into whoever changed the setting. Dispose removes it again.
				TaldetoGlobal.Settings.OnChangedSettingUrlBase += this._onChangedSettingUrlBase = (a, d) =>
				{
					try
					{
						this._urlBase = TaldetoGlobal.Settings.UrlBase;
						
						this.GoToUrl(this._urlBase);
					}
					catch
					{
						/* ignored */
					}
				};
				
				
				// Appends, so the list grows only once because setup runs once.
				_excludedDomain.AddRange(TaldetoGlobal.Settings.ExcludedDomain);

				this._loggingLevel = TaldetoGlobal.Settings.LoggingLevel;
				this._allowScriptingErrors = TaldetoGlobal.Settings.ShouldAllowScriptErrors;
				
				// Hidden until DocumentCompleted finds no error state.
				webBrowser.Visible = false;
				
				webBrowser.DocumentTitleChanged   += webBrowser_DocumentTitleChanged;

				webBrowser.StartNavigate          += this.WebBrowserOnStartNavigate;
				webBrowser.StartNewWindow         += this.WebBrowserOnStartNewWindow;
				webBrowser.NewWindow              += this.WebBrowserOnNewWindow;
				webBrowser.DocumentCompleted      += this.WebBrowserOnDocumentCompleted;
				webBrowser.DownloadComplete       += this.WebBrowserOnDownloadComplete;
				webBrowser.FileDownload           += this.WebBrowserOnFileDownload;
				
				webBrowser.Navigating             += this.WebBrowserOnNavigating;
				webBrowser.Navigated              += this.WebBrowserOnNavigated;
				webBrowser.NavigateError          += this.WebBrowserOnNavigateError;
				
				webBrowser.Dock                    = DockStyle.Fill;
				// With browser shortcuts off, Form_KeyDown supplies copy, cut and paste through
				// document commands.
				webBrowser.WebBrowserShortcutsEnabled = false;
				webBrowser.IsWebBrowserContextMenuEnabled = false;

				// Overrides the designer's fixed true with the setting, so script errors surface
				// only when allowed.
				webBrowser.ScriptErrorsSuppressed = !this._allowScriptingErrors;
				
				panelLoading.Dock             = DockStyle.Fill;
				panelLoading.BackColor        = Color.White;
				panelConnectionFailed.Dock = DockStyle.Fill;
				panelConnectionFailed.BackColor = Color.White;
				panelInitialize.Dock          = DockStyle.Fill;
				panelInitialize.BackColor = Color.White;
				
				// Example: AppUrlBase set to a host with no trailing slash gets "/" added, and
				// suffix "home" then yields that host followed by "/home".
				if (this.PreloadUrl)
				{
					var url = this.AppUrlBase + this.AppUrlSuffix;
					this.GoToUrl(url);
				}

				// Set last, inside the lock, so a caller that sees true finds the events already
				// wired.
				_hasInitialized = true;
			}
		}
		
		private int ErrorStatusCode
		{
			get
			{
				return this._errorStatusCode;
			}
			set
			{
				// Repeating the same code does not redraw the error overlay, which is why
				// DocumentCompleted calls ShowErrorState itself.
				if (value == _errorStatusCode)
					return;
				
				if (value > 0 && value <= 200)
				{
					// Normal error statuses
				}
				else
				{
					this.ShowErrorState(value);
				}
				
				_errorStatusCode = value;
				
				// Pumps pending messages so the panels repaint at once; queued events, including
				// other browser events, can run here.
				Application.DoEvents();
			}
		}

		/// <summary>
		/// Shows only the connection-failed overlay and resets the title to the default name.
		/// </summary>
		private void ShowErrorState(int errorStatusCode)
		{
			webBrowser.Visible = false;
			panelLoading.Visible = false;
			panelConnectionFailed.Visible = true;
			panelInitialize.Visible = false;
			lblErrorDescription.Text = string.Empty;
			
			Text = DefaultTitle;

			try
			{
				// A numeric string parses even when no member has that value; the label then shows
				// the number. If parsing fails, the label keeps its previous text.
				if (Enum.TryParse(errorStatusCode.ToString(CultureInfo.InvariantCulture), out NavigateErrorStatusCodes statusCode))
				{
					lblErrorMessage.Text = statusCode.ToString();
				}
			}
			catch
			{
				lblErrorMessage.Text = "Unknown";
			}
		}

		private bool IsInErrorState
		{
			// Codes 1 through 200 are fine; 0, negative codes such as the -1 from the host check,
			// and codes above 200 all count as errors.
			get { return ErrorStatusCode <= 0 || ErrorStatusCode > 200; }
		}
		
		/// <summary>
		/// Records the status first so DocumentCompleted can draw the matching overlay later.
		/// </summary>
		private void WebBrowserOnNavigateError(object sender, BrowserExtendedNavigateErrorEventArgs e)
		{ 
			this.LogToUI("NavigateError", $"{e.Url} Status={e.StatusCode}");

			this.ErrorStatusCode = e.StatusCode;

			if (this.IsInErrorState == false)
				return;

			// A denied response for a page on the base host is redirected once to the directory
			// forms page; the path test stops that page's own denial from looping.
			if (e.StatusCode == (int)NavigateErrorStatusCodes.HTTP_STATUS_DENIED && e.Url.StartsWith(this._urlBase) && e.Url.Contains("/auth/DirectoryForms/") == false)
			{
				this.GoToUrl(this._urlBase + "/auth/DirectoryForms/");
				return;
			}

			// Any other error cancels the browser's own error page so the control's overlay is
			// shown instead.
			e.Cancel = true;
		}

		private void WebBrowserOnNavigating(object sender, WebBrowserNavigatingEventArgs e)
		{
			this.LogToUI("Navigating", e.Url.ToString());
		}

		private void WebBrowserOnNavigated(object sender, WebBrowserNavigatedEventArgs e)
		{
			this.LogToUI("Navigated", e.Url.ToString());
		}

		private void WebBrowserOnFileDownload(object sender, EventArgs eventArgs)
		{
			this.LogToUI("FileDownload", "Event");
		}

		private void WebBrowserOnDownloadComplete(object sender, EventArgs eventArgs)
		{
			this.LogToUI("DownloadComplete", string.Empty);

			// Document or Window can be null between loads, so hooking waits until both exist.
			if (webBrowser.Document != null &&
			    webBrowser.Document.Window != null)
			{
				// A page raises this event several times; removing first keeps one subscription each.
				webBrowser.Document.Window.Error -= this.WindowOnError;
				webBrowser.Document.Window.Error += this.WindowOnError;
				
				var btnClose = webBrowser.Document.GetElementById("btnResultClose");
				var btnOk = webBrowser.Document.GetElementById("btnResultOk");
				
				// The result buttons are wired only when the page has both, so a page with just
				// one behaves like a plain page.
				if (btnClose != null && btnOk != null)
				{
					btnClose.Click -= this.BtnCloseOnClick;
					btnOk.Click    -= this.BtnOkOnClick;
					btnClose.Click += this.BtnCloseOnClick;
					btnOk.Click    += this.BtnOkOnClick;
				}
			}
		}
		
		/// <summary>
		///   Dialog has closed ... can query value - <see cref="DialogResult"/>.
		/// </summary>
		public event EventHandler DialogClosing;

		/// <summary>
		///   Raises the dialog closing event.
		/// </summary>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		protected void OnDialogClosing(EventArgs e)
		{
			// Raised after DialogResult and DialogResultValue are set, so subscribers can read
			// them.
			if (DialogClosing != null)
				DialogClosing(this, e);
		}
		
		/// <summary>
		///   Gets value indicating how the dialog was closed.
		/// </summary>
		/// <value>
		///   The dialog result.
		/// </value>
		public DialogResult DialogResult { get; private set; }
		
		/// <summary>
		///   Gets the return value.
		/// </summary>
		/// <value>
		///   The return value.
		/// </value>
		public string DialogResultValue { get; private set; }


		private void BtnOkOnClick(object sender, HtmlElementEventArgs e)
		{
			this.DialogResult = DialogResult.OK;

			// Stops the click from bubbling and cancels its default page action, so the page does
			// not navigate or submit.
			e.BubbleEvent = false;
			e.ReturnValue = false;
			
			// The page's getStuff function supplies the value; a result that is not a string
			// becomes null.
			if (webBrowser.Document != null)
				this.DialogResultValue = webBrowser.Document.InvokeScript("getStuff") as string;
			
			this.OnDialogClosing(new EventArgs());
		}

		private void BtnCloseOnClick(object sender, HtmlElementEventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;

			e.BubbleEvent = false;
			e.ReturnValue = false;
			
			this.DialogResultValue = null;
			
			this.OnDialogClosing(new EventArgs());
		}

		private void WindowOnUnload(object sender, HtmlElementEventArgs e)
		{
			this.LogToUI("WindowOnUnload", $"KC={e.KeyPressedCode}, Ctrl={e.CtrlKeyPressed}, Alt={e.AltKeyPressed}, Shift={e.ShiftKeyPressed}");

			e.BubbleEvent = false;
		}
		
		
		private void WindowOnError(object sender, HtmlElementErrorEventArgs e)
		{
			this.LogToUI("WindowOnError", $"{e.Url} :: [{e.LineNumber}] {e.Description}");
			
			// Marks the script error handled so the browser shows no error dialog; it is only
			// logged.
			e.Handled = true;
		}
		
		private void WebBrowserOnDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
		{
			this.LogToUI("DocumentCompleted", e.Url.ToString());
			
			// _urlBase must hold an absolute address here; the Uri constructor throws on null or
			// relative text.
			var urlBase = new Uri(this._urlBase);

			// Prevent Navigating to this Url
			if (string.Equals(e.Url.Host, urlBase.Host, StringComparison.OrdinalIgnoreCase) == false && this.AllowExternalUrl == false && ((this.webBrowser.Url != null) && string.Equals(this.webBrowser.Url.Host, urlBase.Host, StringComparison.OrdinalIgnoreCase) == false))
			{
				this.ErrorStatusCode = -1;

				return;
			}

			// Redraws even when the status has not changed, since the ErrorStatusCode setter skips
			// repeats.
			if (this.IsInErrorState)
			{
				this.ShowErrorState(this._errorStatusCode);
				
				// For a server error, the page title becomes the description shown under the
				// status name.
				if (this._errorStatusCode == (int)NavigateErrorStatusCodes.HTTP_STATUS_SERVER_ERROR)
				{
					this.lblErrorDescription.Text = this.webBrowser.DocumentTitle;
				}
			}
			else
			{
				webBrowser.Visible = true;

				panelLoading.Visible = false;
				panelConnectionFailed.Visible = false;
				panelInitialize.Visible = false;
			}
		}

		/// <summary>
		/// Cancels every new-window request; WebBrowserOnStartNewWindow decides what opens outside
		/// the control.
		/// </summary>
		private void WebBrowserOnNewWindow(object sender, CancelEventArgs cancelEventArgs)
		{
			cancelEventArgs.Cancel = true;
		}

		/// <summary>
		/// Runs before a new window opens: null addresses are refused, mail and phone links go to
		/// the system handler, and everything else leaves the control.
		/// </summary>
		private void WebBrowserOnStartNewWindow(object sender, BrowserExtendedNavigatingEventArgs e)
		{
			if (e.Url == null)
			{
				this.LogToUI("StartNewWindow", "Url is null");

				e.Cancel = true;
				return;
			}

			// Leave 'mailto', 'tel' and 'callto' to the default OS Handler
			if (String.Equals(e.Url.Scheme, "mailto", StringComparison.OrdinalIgnoreCase) ||
			    String.Equals(e.Url.Scheme, "tel", StringComparison.OrdinalIgnoreCase) ||
			    String.Equals(e.Url.Scheme, "callto", StringComparison.OrdinalIgnoreCase))
			{
				this.LogToUI("StartNewWindow", $"{e.Url.Scheme} detected {e.Url}");

				// Allow this to occur
				return;
			}
			
			this.LogToUI("StartNewWindow", e.Url.ToString());

			// will launch default Browser
			e.Cancel = true;
			// Only http and https go to the default browser; other schemes are cancelled and
			// dropped without a message.
			if (e.Url.Scheme == Uri.UriSchemeHttp || e.Url.Scheme == Uri.UriSchemeHttps)
				Process.Start(new ProcessStartInfo(e.Url.ToString()) { UseShellExecute = true} );
		}

		/// <summary>
		/// Covers in-place navigation: mail, phone and javascript links proceed, http and https
		/// proceed, and any other scheme is cancelled and logged.
		/// </summary>
		private void WebBrowserOnStartNavigate(object sender, BrowserExtendedNavigatingEventArgs e)
		{
			this.LogToUI("StartNavigate", e.Url.ToString());

			if (String.Equals(e.Url.Scheme, "mailto", StringComparison.OrdinalIgnoreCase) ||
			    String.Equals(e.Url.Scheme, "tel", StringComparison.OrdinalIgnoreCase) ||
			    String.Equals(e.Url.Scheme, "callto", StringComparison.OrdinalIgnoreCase) || 
			    string.Equals(e.Url.Scheme, "javascript", StringComparison.OrdinalIgnoreCase))
			{
				this.LogToUI("StartNavigate", $"{e.Url.Scheme} detected {e.Url}");
				// Allow this to occur
				return;
			}
			
			if (e.Url.Scheme != Uri.UriSchemeHttp && e.Url.Scheme != Uri.UriSchemeHttps)
			{
				TaldetoGlobal.Log("ActiveWindow", "StartNavigate", "[ERROR] InvalidUrlScheme scheme='{0}'", e.Url.Scheme);
				e.Cancel = true;
			}
		}

		private void webBrowser_DocumentTitleChanged(object sender, EventArgs e)
		{
			if (this.IsInErrorState)
			{
				this.LogToUI("TitleChanged", $"Title: {webBrowser.DocumentTitle} SKIPPED - ErrorState");

				return;
			}
			
			this.LogToUI("TitleChanged", $"Title: {webBrowser.DocumentTitle}");
			// Copies the page title to the parent, so the control must already be inside a
			// container.
			this.Parent.Text = webBrowser.DocumentTitle;
		}


		/// <summary>
		/// Adds a time-stamped line to the hidden log list and to the shared log.
		/// </summary>
		internal void LogToUI(string component, string message)
		{
			// Example: the round-trip text of an Unspecified time has no offset, so skipping the
			// 11 date characters leaves "HH:mm:ss.fffffff".
			var text = $"{DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Unspecified).ToString("o").Substring(11)} [{component}] {message}";
			
			// prevent list from getting too large
			while (lstLogger.Items.Count - 1 > 100)
				lstLogger.Items.RemoveAt(100);

			lstLogger.Items.Insert(0, text);
			lstLogger.SelectedIndex = 0;

			TaldetoGlobal.Log("ActiveWindow", "LogToUI", text);
		}

		/// <summary>
		/// The hidden address box navigates when Enter is pressed.
		/// </summary>
		private void textNavigateUrl_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r')
			{
				this.GoToUrl(textNavigateUrl.Text);
			}
		}
		
		/// <summary>
		/// Retries the base address, not the page that failed.
		/// </summary>
		void btnRetry_Click(object sender, EventArgs e)
		{
			this.GoToUrl(this._urlBase);
		}

		/// <summary>
		/// Every navigation passes through here, so it resets the error status first. Without post
		/// data it sends a GET; with post data it sends a form-encoded UTF-8 body.
		/// </summary>
		public void GoToUrl(string url, string postData = "", string header = "")
		{
			this.textNavigateUrl.Text = url;
			
			// Reset Error State
			this.ErrorStatusCode = 200;
			
			var headers = new List<string>();
			
			// Produces e.g. "X-WelvaTra-Client: Outlook/<control version><assembly version>;
			// Outlook-Version:…; Exchange-Version:…; Outlook-Platform:…".
			// Reflection.ProductVersion is appended with no separator.
			var taldetoHeader = "X-WelvaTra-Client: Outlook/" + this.ProductVersion;
			
			try
			{
				taldetoHeader += Reflection.ProductVersion;

                // Each version read has its own catch, so one failed read leaves "n/a" for that
                // field and the rest of the header still builds.
                if (WelvaTra.AddinModule.CurrentInstance.OutlookApp != null)
                {
                    var outlookVersion = "n/a";
                    try
                    {
                        outlookVersion = WelvaTra.AddinModule.CurrentInstance.OutlookApp.Version;
                    }
                    catch { }
                    
                    var exchangeVersion = "n/a";
                    try
                    {
                        exchangeVersion = WelvaTra.AddinModule.CurrentInstance.OutlookApp.Session.ExchangeMailboxServerVersion;
                    } 
                    catch { }
                    
                    taldetoHeader += "; Outlook-Version:" + outlookVersion.Trim() + "; Exchange-Version:" + exchangeVersion + "; Outlook-Platform:" + this.getClientOSVersion();
                }
            }
            catch (Exception exception)
            {
            }
					
			// If the block above throws, the header keeps whatever was added before the failure.
			headers.Add(taldetoHeader);
			
			try
			{
				if (string.IsNullOrWhiteSpace(postData))
				{
					var headersText = headers.ToString(Environment.NewLine);
					
					this.webBrowser.Navigate(url, string.Empty, null, headersText);
				}
				else
				{
					headers.Add("Content-Type: application/x-www-form-urlencoded");
					var headersText = headers.ToString(Environment.NewLine);
					
					this.webBrowser.Navigate(url, string.Empty, Encoding.UTF8.GetBytes(postData), headersText);
				}
			}
			catch (ObjectDisposedException)
			{
				// browser is tearing down
			}
			catch (Exception ex)
			{
				TaldetoGlobal.Log("ActiveWindow", "GoToUrl:Navigate", "Url:{0} HasPostData:{1}", url, !string.IsNullOrWhiteSpace(postData));
				TaldetoGlobal.logger.Error(ex.Message, ex);
			}
		}

		/// <summary>
		/// Builds the platform text for the header. Installed framework versions are joined with ",
		/// ", skipping items that are not Version values, and "N/A" is used when none are found.
		/// </summary>
		private string getClientOSVersion()
		{
			String installedFrameworks = null;

			System.Collections.IEnumerable frameworkVersions = null;
			try
			{
				frameworkVersions = FrameworkVersionDetection.InstalledFrameworkVersions;
			}
			catch { }

			if (frameworkVersions != null)
			{
				var frameworkVersionsEnumerator = frameworkVersions.GetEnumerator();
				if (frameworkVersionsEnumerator != null)
				{
					while (frameworkVersionsEnumerator.MoveNext())
					{
						var frameworkVersion = frameworkVersionsEnumerator.Current as Version;
						if (frameworkVersion != null)
						{
							installedFrameworks = installedFrameworks == null ? frameworkVersion.ToString() : installedFrameworks + ", " + frameworkVersion.ToString();
						}
					}
				}
			}

			if (string.IsNullOrEmpty(installedFrameworks))
			{
				installedFrameworks = "N/A";
			}

			// Arguments sit out of order: the name comes first, then the edition, then the build
			// in parentheses, e.g. "<name> <edition> (Build: <build>); OS Bits: 64; …".
			string returnValue = string.Format("{0} {2} (Build: {1}); OS Bits: {3}; Process Bits: {4}; .NET Versions: {5}",
					OsVersionDetection.Details.Name,
					OsVersionDetection.BuildVersion,
					OsVersionDetection.Edition,
					OsVersionDetection.IsOs64Bit ? "64" : "32", 
					OsVersionDetection.ProcessBitness,
					installedFrameworks);

			return returnValue;
		}

		/// <summary>
		/// Lets the user type a new base address, saves it under HKEY_CURRENT_USER and loads it,
		/// even when the save fails.
		/// </summary>
		public void menuItemChangeAddress_Click(object sender, EventArgs e)
		{

			string ReturnValue = null;

			try
			{
				InputBoxForm ibf = new InputBoxForm();
				ibf.Title = "Set MatrixPlace Service Address";
				ibf.Prompt = "Enter MatrixPlace Service Address.  Example: https://service.example/";
				ibf.DefaultResponse = _urlBase;
				DialogResult dResult = ibf.ShowDialog();
				if (dResult != DialogResult.OK)
				{
					return;
				}

				ReturnValue = ibf.ReturnValue;
				if (string.IsNullOrWhiteSpace(ReturnValue))
				{
					return;
				}

			}
			catch { }

			try
			{
				Uri safeUrl = null;
				// Only absolute addresses pass; the text is stored as typed, not in its parsed
				// form.
				if (!Uri.TryCreate(ReturnValue, UriKind.Absolute, out safeUrl))
				{
					MessageBox.Show("Unable to parse provided value into MatrixPlace service address.", "Error with value", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}

				// This path updates only the field and the registry, not TaldetoGlobal.Settings.
				_urlBase = ReturnValue;

				bool wroteRegValue = RegistryHelper.WriteRegistry(RegistryHive.CurrentUser, TortadorInstallRootRegKeyName,
					TortadorInstallRootRegValueBaseUrl, RegistryValueKind.String, ReturnValue);
				if (!wroteRegValue)
				{
					MessageBox.Show("Unable to save provided value.", "Error saving value", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				GoToUrl(_urlBase);

			}
			catch (Exception exception)
			{
			}

		}
		
		public string AppUrlSuffix { get; set; }
		
		/// <summary>
		/// Normalises to a trailing slash, so a base without one gains "/"; null is stored as is.
		/// </summary>
		public string AppUrlBase
		{
			get { return this._urlBase; }
			set
			{
				if (value != null && value.EndsWith("/") == false)
					value += "/";
				this._urlBase = value;
			}
		}
		
		/// <summary>
		/// Read by DocumentCompleted to decide whether pages on a host other than the base may stay
		/// loaded.
		/// </summary>
		public bool AllowExternalUrl
		{
			get
			{
				// False unless the scripting object is a ClsTaldetoScriptAPI carrying WindowData.
				if (this.webBrowser == null || this.webBrowser.ObjectForScripting == null)
					return false;
				
				var clsTaldetoScriptAPI = this.webBrowser.ObjectForScripting as ClsTaldetoScriptAPI;
				
				if (clsTaldetoScriptAPI == null)
					return false;
				
				if (clsTaldetoScriptAPI.WindowData == null)
					return false;
				
				return clsTaldetoScriptAPI.WindowData.ShouldAllowExternalUrl;
			}
		}
		
		/// <summary>
		/// Also switches AllowExternalUrl, which reads WindowData from this object.
		/// </summary>
		public void SetObjectForScripting(object clsTaldetoScriptAPI)
		{
			this.webBrowser.ObjectForScripting = clsTaldetoScriptAPI;
		}

		/// <summary>
		/// Passes the strings to the page's eval function; a missing document or a script failure
		/// is swallowed, so callers get no sign of failure.
		/// </summary>
		public void InvokeDocumentScript(string[] codeString)
		{
			try
			{
                this.webBrowser.Document.InvokeScript("eval", codeString);
            }
			catch (ObjectDisposedException)
			{
				/* ignored */
			}
			catch (Exception)
			{
				/* ignored */
			}
		}

		/// <summary>
		/// Context-menu version of the address change: it starts from the settings value and also
		/// writes the new base back to TaldetoGlobal.Settings.
		/// </summary>
		private void toolStripMenuItemChangeAddressToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				InputBoxForm ibf = new InputBoxForm();
				ibf.Title = "Set MatrixPlace Service Address";
				ibf.Prompt = "Enter MatrixPlace Service Address.  Example: https://service.example/";
				ibf.DefaultResponse = TaldetoGlobal.Settings.UrlBase;
				DialogResult dResult = ibf.ShowDialog();
				if (dResult != DialogResult.OK)
				{
					return;
				}

				string ReturnValue = ibf.ReturnValue;
				if (string.IsNullOrWhiteSpace(ReturnValue))
				{
					return;
				}

				Uri safeUrl = null;
				if (!Uri.TryCreate(ReturnValue, UriKind.Absolute, out safeUrl))
				{
					MessageBox.Show("Unable to parse provided value into MatrixPlace service address.", "Error with value", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}

				_urlBase = ReturnValue;
				TaldetoGlobal.Settings.UrlBase = _urlBase;

				bool wroteRegValue = RegistryHelper.WriteRegistry(RegistryHive.CurrentUser, TortadorInstallRootRegKeyName,
					TortadorInstallRootRegValueBaseUrl, RegistryValueKind.String, ReturnValue);
				if (!wroteRegValue)
				{
					MessageBox.Show("Unable to save provided value.", "Error saving value", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				GoToUrl(_urlBase);

			}
			catch { }
		}
		
        /// <summary>
        /// Maps Ctrl+V, Ctrl+C and Ctrl+X to document commands; the equality test on ModifierKeys
        /// means Ctrl+Shift or Ctrl+Alt combinations do not match.
        /// </summary>
        public void Form_KeyDown(object sender, KeyEventArgs e)
        {
	        this.LogToUI("KeyDown", $"KC={e.KeyCode}, Ctrl={e.Control}, Alt={e.Alt}, Modifiers={e.Modifiers}");
	        
            try
            {
		        if (e.KeyCode == Keys.V && Control.ModifierKeys == Keys.Control) 
		        {
			        this.LogToUI("KeyDown", "Has Pasted...");

			        // Paste takes the clipboard text and hands it to the document's Paste command.
			        var d = Clipboard.GetText();
			        if (this.webBrowser.Document != null)
				        this.webBrowser.Document.ExecCommand("Paste", false, d);
			        
			        // Marks the key handled and suppresses its key press so the browser does not
			        // process the shortcut a second time.
			        e.Handled = true;
			        e.SuppressKeyPress = true;
		        }
		        else if (e.KeyCode == Keys.C && Control.ModifierKeys == Keys.Control) 
		        {
			        this.LogToUI("KeyDown", "Has Copied...");
			        
			        // Clearing first means the clipboard ends up empty if the document copies
			        // nothing.
			        Clipboard.Clear();
			        
			        if (this.webBrowser.Document != null)
				        this.webBrowser.Document.ExecCommand("Copy", false, false);
			        
			        e.Handled = true;
			        e.SuppressKeyPress = true;
		        }
		        else if (e.KeyCode == Keys.X && Control.ModifierKeys == Keys.Control) 
		        {
			        this.LogToUI("KeyDown", "Has Cut...");
			        
			        Clipboard.Clear();
			        
			        if (this.webBrowser.Document != null)
				        this.webBrowser.Document.ExecCommand("Cut", false, false);
			        
			        e.Handled = true;
			        e.SuppressKeyPress = true;
		        }
            }
            catch
            {
	            // dont let exception cause further problems
            }
        }

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
				this.components.Dispose();

			// Unhooks the global settings event, or the shared settings object would keep this
			// disposed control alive and still call GoToUrl on it.
			if (disposing && this._onChangedSettingUrlBase != null)
				TaldetoGlobal.Settings.OnChangedSettingUrlBase -= this._onChangedSettingUrlBase;

			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout: three overlay panels for startup, loading and connection failure, a
		/// hidden address box and log list, and the browser. The browser and the error panels share
		/// one context menu that offers the address change.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			this.panelConnectionFailed = new Panel();
			this.toolStripMenuItemChangeAddress = new ContextMenuStrip(this.components);
			this.toolStripMenuItemChangeAddressToolStripMenuItem = new ToolStripMenuItem();
			this.panel3 = new Panel();
			this.panel2 = new Panel();
			this.tableLayoutPanel1 = new TableLayoutPanel();
			this.btnRetry = new Button();
			this.panelConnectionError = new Panel();
			this.labelConnectionError = new Label();
			this.panelInitialize = new Panel();
			this.panel5 = new Panel();
			this.label3 = new Label();
			this.panelLoading = new Panel();
			this.panel4 = new Panel();
			this.label2 = new Label();
			this.textNavigateUrl = new TextBox();
			this.lstLogger = new ComboBox();
			this.webBrowser = new ExtendedWebBrowser();
			this.lblErrorDescription = new GrowLabel();
			this.lblErrorMessage = new GrowLabel();
			this.panelConnectionFailed.SuspendLayout();
			this.toolStripMenuItemChangeAddress.SuspendLayout();
			this.panel3.SuspendLayout();
			this.panel2.SuspendLayout();
			this.tableLayoutPanel1.SuspendLayout();
			this.panelConnectionError.SuspendLayout();
			this.panelInitialize.SuspendLayout();
			this.panel5.SuspendLayout();
			this.panelLoading.SuspendLayout();
			this.panel4.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelConnectionFailed
			// 
			this.panelConnectionFailed.ContextMenuStrip = this.toolStripMenuItemChangeAddress;
			this.panelConnectionFailed.Controls.Add(this.panel3);
			this.panelConnectionFailed.Controls.Add(this.panel2);
			this.panelConnectionFailed.Controls.Add(this.panelConnectionError);
			this.panelConnectionFailed.Location = new Point(24, 112);
			this.panelConnectionFailed.Name = "panelConnectionFailed";
			this.panelConnectionFailed.Size = new Size(299, 81);
			this.panelConnectionFailed.TabIndex = 5;
			this.panelConnectionFailed.Visible = false;
			// 
			// toolStripMenuItemChangeAddress
			// 
			this.toolStripMenuItemChangeAddress.Items.AddRange(new ToolStripItem[] { this.toolStripMenuItemChangeAddressToolStripMenuItem });
			this.toolStripMenuItemChangeAddress.Name = "toolStripMenuItemChangeAddress";
			this.toolStripMenuItemChangeAddress.Size = new Size(271, 26);
			// 
			// toolStripMenuItemChangeAddressToolStripMenuItem
			// 
			this.toolStripMenuItemChangeAddressToolStripMenuItem.Name = "toolStripMenuItemChangeAddressToolStripMenuItem";
			this.toolStripMenuItemChangeAddressToolStripMenuItem.Size = new Size(270, 22);
			this.toolStripMenuItemChangeAddressToolStripMenuItem.Text = "Change MatrixPlace Service Address";
			this.toolStripMenuItemChangeAddressToolStripMenuItem.Click += this.toolStripMenuItemChangeAddressToolStripMenuItem_Click;
			// 
			// panel3
			// 
			this.panel3.Controls.Add(this.lblErrorDescription);
			this.panel3.Controls.Add(this.lblErrorMessage);
			this.panel3.Dock = DockStyle.Top;
			this.panel3.Location = new Point(0, 160);
			this.panel3.Name = "panel3";
			this.panel3.Size = new Size(299, 120);
			this.panel3.TabIndex = 5;
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.tableLayoutPanel1);
			this.panel2.Dock = DockStyle.Top;
			this.panel2.Location = new Point(0, 80);
			this.panel2.Name = "panel2";
			this.panel2.Size = new Size(299, 80);
			this.panel2.TabIndex = 4;
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.ColumnCount = 3;
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 80F));
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
			this.tableLayoutPanel1.Controls.Add(this.btnRetry, 1, 0);
			this.tableLayoutPanel1.Dock = DockStyle.Fill;
			this.tableLayoutPanel1.Location = new Point(0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 1;
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel1.Size = new Size(299, 80);
			this.tableLayoutPanel1.TabIndex = 0;
			// 
			// btnRetry
			// 
			this.btnRetry.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.btnRetry.Location = new Point(112, 3);
			this.btnRetry.Name = "btnRetry";
			this.btnRetry.Size = new Size(74, 28);
			this.btnRetry.TabIndex = 1;
			this.btnRetry.Text = "Retry";
			this.btnRetry.UseVisualStyleBackColor = true;
			this.btnRetry.Click += this.btnRetry_Click;
			// 
			// panelConnectionError
			// 
			this.panelConnectionError.ContextMenuStrip = this.toolStripMenuItemChangeAddress;
			this.panelConnectionError.Controls.Add(this.labelConnectionError);
			this.panelConnectionError.Dock = DockStyle.Top;
			this.panelConnectionError.Location = new Point(0, 0);
			this.panelConnectionError.Name = "panelConnectionError";
			this.panelConnectionError.Padding = new Padding(20);
			this.panelConnectionError.Size = new Size(299, 80);
			this.panelConnectionError.TabIndex = 3;
			// 
			// labelConnectionError
			// 
			this.labelConnectionError.ContextMenuStrip = this.toolStripMenuItemChangeAddress;
			this.labelConnectionError.Dock = DockStyle.Fill;
			this.labelConnectionError.Location = new Point(20, 20);
			this.labelConnectionError.Name = "labelConnectionError";
			this.labelConnectionError.Size = new Size(259, 40);
			this.labelConnectionError.TabIndex = 0;
			this.labelConnectionError.Text = "Can't connect to MatrixPlace service!";
			this.labelConnectionError.TextAlign = ContentAlignment.MiddleCenter;
			// 
			// panelInitialize
			// 
			this.panelInitialize.Controls.Add(this.panel5);
			this.panelInitialize.Location = new Point(24, 199);
			this.panelInitialize.Name = "panelInitialize";
			this.panelInitialize.Size = new Size(291, 147);
			this.panelInitialize.TabIndex = 8;
			this.panelInitialize.Visible = false;
			// 
			// panel5
			// 
			this.panel5.Controls.Add(this.label3);
			this.panel5.Dock = DockStyle.Top;
			this.panel5.Location = new Point(0, 0);
			this.panel5.Name = "panel5";
			this.panel5.Padding = new Padding(20);
			this.panel5.Size = new Size(291, 80);
			this.panel5.TabIndex = 5;
			// 
			// label3
			// 
			this.label3.Dock = DockStyle.Fill;
			this.label3.Location = new Point(20, 20);
			this.label3.Name = "label3";
			this.label3.Size = new Size(251, 40);
			this.label3.TabIndex = 0;
			this.label3.Text = "Loading, please wait.";
			this.label3.TextAlign = ContentAlignment.MiddleCenter;
			// 
			// panelLoading
			// 
			this.panelLoading.Controls.Add(this.panel4);
			this.panelLoading.Location = new Point(24, 362);
			this.panelLoading.Name = "panelLoading";
			this.panelLoading.Size = new Size(301, 94);
			this.panelLoading.TabIndex = 9;
			this.panelLoading.Visible = false;
			// 
			// panel4
			// 
			this.panel4.Controls.Add(this.label2);
			this.panel4.Dock = DockStyle.Top;
			this.panel4.Location = new Point(0, 0);
			this.panel4.Name = "panel4";
			this.panel4.Padding = new Padding(20);
			this.panel4.Size = new Size(301, 80);
			this.panel4.TabIndex = 4;
			// 
			// label2
			// 
			this.label2.Dock = DockStyle.Fill;
			this.label2.Location = new Point(20, 20);
			this.label2.Name = "label2";
			this.label2.Size = new Size(261, 40);
			this.label2.TabIndex = 0;
			this.label2.Text = "Loading...";
			this.label2.TextAlign = ContentAlignment.MiddleCenter;
			// 
			// textNavigateUrl
			// 
			this.textNavigateUrl.Dock = DockStyle.Top;
			this.textNavigateUrl.Location = new Point(0, 0);
			this.textNavigateUrl.Name = "textNavigateUrl";
			this.textNavigateUrl.Size = new Size(342, 20);
			this.textNavigateUrl.TabIndex = 10;
			this.textNavigateUrl.Visible = false;
			this.textNavigateUrl.KeyPress += this.textNavigateUrl_KeyPress;
			// 
			// lstLogger
			// 
			this.lstLogger.Dock = DockStyle.Bottom;
			this.lstLogger.DropDownStyle = ComboBoxStyle.DropDownList;
			this.lstLogger.FlatStyle = FlatStyle.System;
			this.lstLogger.FormattingEnabled = true;
			this.lstLogger.Location = new Point(0, 587);
			this.lstLogger.Name = "lstLogger";
			this.lstLogger.Size = new Size(342, 21);
			this.lstLogger.TabIndex = 12;
			this.lstLogger.Visible = false;
			// 
			// webBrowser
			// 
			this.webBrowser.AllowWebBrowserDrop = false;
			this.webBrowser.ContextMenuStrip = this.toolStripMenuItemChangeAddress;
			this.webBrowser.IsWebBrowserContextMenuEnabled = false;
			this.webBrowser.Location = new Point(24, 48);
			this.webBrowser.MinimumSize = new Size(20, 20);
			this.webBrowser.Name = "webBrowser";
			this.webBrowser.ScriptErrorsSuppressed = true;
			this.webBrowser.Size = new Size(235, 46);
			this.webBrowser.TabIndex = 11;
			this.webBrowser.Visible = false;
			this.webBrowser.DocumentCompleted += this.WebBrowserOnDocumentCompleted;
			// 
			// lblErrorDescription
			// 
			this.lblErrorDescription.Dock = DockStyle.Top;
			this.lblErrorDescription.Location = new Point(0, 17);
			this.lblErrorDescription.Name = "lblErrorDescription";
			this.lblErrorDescription.Padding = new Padding(10, 2, 10, 2);
			this.lblErrorDescription.Size = new Size(299, 17);
			this.lblErrorDescription.TabIndex = 5;
			this.lblErrorDescription.Text = "Error Description";
			this.lblErrorDescription.TextAlign = ContentAlignment.TopCenter;
			// 
			// lblErrorMessage
			// 
			this.lblErrorMessage.Dock = DockStyle.Top;
			this.lblErrorMessage.Location = new Point(0, 0);
			this.lblErrorMessage.Name = "lblErrorMessage";
			this.lblErrorMessage.Padding = new Padding(10, 2, 10, 2);
			this.lblErrorMessage.Size = new Size(299, 17);
			this.lblErrorMessage.TabIndex = 4;
			this.lblErrorMessage.Text = "ERR_MSG";
			this.lblErrorMessage.TextAlign = ContentAlignment.TopCenter;
			// 
			// ActiveBrowser
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.lstLogger);
			this.Controls.Add(this.webBrowser);
			this.Controls.Add(this.textNavigateUrl);
			this.Controls.Add(this.panelLoading);
			this.Controls.Add(this.panelInitialize);
			this.Controls.Add(this.panelConnectionFailed);
			this.Name = "ActiveBrowser";
			this.Size = new Size(342, 608);
			this.panelConnectionFailed.ResumeLayout(false);
			this.toolStripMenuItemChangeAddress.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.panelConnectionError.ResumeLayout(false);
			this.panelInitialize.ResumeLayout(false);
			this.panel5.ResumeLayout(false);
			this.panelLoading.ResumeLayout(false);
			this.panel4.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
