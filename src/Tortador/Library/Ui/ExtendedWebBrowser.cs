/*
 * Extends the WinForms WebBrowser so a host can see and cancel navigations, new-window requests
 * and navigation errors, and hear download events from the hosted control's DWebBrowserEvents2
 * interface. After the base class creates its own sink, CreateSink looks up the DWebBrowserEvents2
 * connection point on the ActiveX instance and advises a private sink object on it. DetachSink
 * unadvises that sink with the saved cookie before the base detaches. Each sink method wraps the
 * COM arguments in an event-args object and raises the matching event on the browser.
 * BeforeNavigate2, NewWindow3 and NavigateError then copy the handlers' Cancel back into their ref
 * cancel argument.
 */
namespace Tortador.Library.Ui
{
	using System;
	using System.ComponentModel;
	using System.Runtime.InteropServices;
	using System.Runtime.InteropServices.ComTypes;
	using System.Windows.Forms;

	/// <summary>
	///   WebBrowser raising the DWebBrowserEvents2 events that WebBrowser itself does not pass on.
	/// </summary>
	public class ExtendedWebBrowser : WebBrowser
	{
		/// <summary>
		/// Null until CreateSink finds a connection point, and null again after DetachSink;
		/// DetachSink unadvises only while it is set.
		/// </summary>
		private IConnectionPoint _connectionPoint;
		/// <summary>
		/// Cookie from Advise, which Unadvise needs to drop this sink.
		/// </summary>
		private int _cookie;

		public event EventHandler<BrowserExtendedNavigatingEventArgs> StartNavigate;
		public event EventHandler<BrowserExtendedNavigatingEventArgs> StartNewWindow;
		public event EventHandler<BrowserExtendedNavigateErrorEventArgs> NavigateError;
		public event EventHandler DownloadComplete;
		/// <summary>
		/// new hides WebBrowser's own FileDownload, so a handler added through a WebBrowser-typed
		/// reference goes to the base event, not this one.
		/// </summary>
		public new event EventHandler FileDownload;

		protected override void CreateSink()
		{
			base.CreateSink();

			var container = this.ActiveXInstance as IConnectionPointContainer;
			// Without a connection point container no extra sink is added, and _connectionPoint
			// stays null.
			if (container == null)
				return;

			var guid = typeof(DWebBrowserEvents2).GUID;
			container.FindConnectionPoint(ref guid, out _connectionPoint);
			_connectionPoint.Advise(new WebBrowserEventSink(this), out _cookie);
		}

		protected override void DetachSink()
		{
			if (_connectionPoint != null)
			{
				_connectionPoint.Unadvise(_cookie);
				_connectionPoint = null;
			}

			base.DetachSink();
		}

		private static Uri ToUri(object url)
		{
			// TryCreate leaves uri null on failure, so a non-string or a relative URL such as
			// "page.html" is passed on as a null Url.
			Uri.TryCreate(url as string, UriKind.Absolute, out var uri);
			return uri;
		}

		[ClassInterface(ClassInterfaceType.None)]
		private class WebBrowserEventSink : StandardOleMarshalObject, DWebBrowserEvents2
		{
			private readonly ExtendedWebBrowser _browser;

			public WebBrowserEventSink(ExtendedWebBrowser browser)
			{
				_browser = browser;
			}

			public void BeforeNavigate2(object pDisp, ref object url, ref object flags, ref object targetFrameName, ref object postData, ref object headers, ref bool cancel)
			{
				var e = new BrowserExtendedNavigatingEventArgs(ToUri(url));
				_browser.StartNavigate?.Invoke(_browser, e);
				// Copying e.Cancel back through the ref argument is how a handler stops the
				// navigation.
				cancel = e.Cancel;
			}

			public void NewWindow3(ref object ppDisp, ref bool cancel, uint dwFlags, string bstrUrlContext, string bstrUrl)
			{
				var e = new BrowserExtendedNavigatingEventArgs(ToUri(bstrUrl));
				_browser.StartNewWindow?.Invoke(_browser, e);
				cancel = e.Cancel;
			}

			public void NavigateError(object pDisp, ref object url, ref object frame, ref object statusCode, ref bool cancel)
			{
				var e = new BrowserExtendedNavigateErrorEventArgs(url as string, Convert.ToInt32(statusCode));
				_browser.NavigateError?.Invoke(_browser, e);
				cancel = e.Cancel;
			}

			public void DownloadComplete()
			{
				_browser.DownloadComplete?.Invoke(_browser, EventArgs.Empty);
			}

			public void FileDownload(bool activeDocument, ref bool cancel)
			{
				_browser.FileDownload?.Invoke(_browser, EventArgs.Empty);
			}
		}
	}

	[ComImport, Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	internal interface DWebBrowserEvents2
	{
		[DispId(250)]
		void BeforeNavigate2([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp, [In] ref object url, [In] ref object flags, [In] ref object targetFrameName, [In] ref object postData, [In] ref object headers, [In, Out] ref bool cancel);

		[DispId(273)]
		void NewWindow3([In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object ppDisp, [In, Out] ref bool cancel, [In] uint dwFlags, [In, MarshalAs(UnmanagedType.BStr)] string bstrUrlContext, [In, MarshalAs(UnmanagedType.BStr)] string bstrUrl);

		[DispId(271)]
		void NavigateError([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp, [In] ref object url, [In] ref object frame, [In] ref object statusCode, [In, Out] ref bool cancel);

		[DispId(104)]
		void DownloadComplete();

		[DispId(270)]
		void FileDownload([In] bool activeDocument, [In, Out] ref bool cancel);
	}

	public class BrowserExtendedNavigatingEventArgs : CancelEventArgs
	{
		public BrowserExtendedNavigatingEventArgs(Uri url)
		{
			Url = url;
		}

		public Uri Url { get; }
	}

	public class BrowserExtendedNavigateErrorEventArgs : CancelEventArgs
	{
		public BrowserExtendedNavigateErrorEventArgs(string url, int statusCode)
		{
			Url = url;
			StatusCode = statusCode;
		}

		public string Url { get; }

		public int StatusCode { get; }
	}
}
