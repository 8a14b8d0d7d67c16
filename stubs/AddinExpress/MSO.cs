// Stand-in for Add-in Express (AddinExpress.MSO): the add-in module, Outlook events and ribbon controls that src/ uses.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using OutlookStandIn;

namespace AddinExpress.MSO
{
    [Flags] public enum ADXOfficeHostApp { ohaOutlook = 1 }
    [Flags] public enum ADXRibbons { msrOutlookMailRead = 1, msrOutlookMailCompose = 2, msrOutlookExplorer = 4 }
    public enum ADXRibbonXControlSize { Regular, Large }

    public delegate void ADXEvents_EventHandler(object sender, EventArgs e);
    public delegate void ADXOlExplorer_EventHandler(object sender, object explorer);
    public delegate void ADXOlInspector_EventHandler(object sender, object inspector, string folderName);
    public delegate void ADXOlItemSend_EventHandler(object sender, ADXOlItemSendEventArgs e);
    public delegate void ADXOlExplorerBeforeViewSwitch_EventHandler(object sender, ADXOlExplorerBeforeViewSwitchEventArgs e);
    public delegate void ADXRibbonOnAction_EventHandler(object sender, IRibbonControl control, bool pressed);
    public delegate void ADXRibbonOnClick_EventHandler(object sender, IRibbonControl control);

    public interface IRibbonControl { object Context { get; } }

    class RibbonControl : IRibbonControl { public object Context { get; set; } }

    public class ADXOlItemSendEventArgs : EventArgs
    {
        public ADXOlItemSendEventArgs(object item, bool cancel) { Item = item; Cancel = cancel; }
        public object Item { get; }
        public bool Cancel { get; set; }
    }

    public class ADXOlExplorerBeforeViewSwitchEventArgs : EventArgs { }

    public class ADXAddinModule : Component
    {
        IContainer container;

        public ADXAddinModule() { CurrentInstance = this; }

        public static ADXAddinModule CurrentInstance { get; private set; }
        public object HostApplication { get; private set; }
        public string AddinName { get; set; }
        public bool RegisterForAllUsers { get; set; }
        public ADXOfficeHostApp SupportedApps { get; set; }

        public event ADXEvents_EventHandler AddinInitialize;
        public event ADXEvents_EventHandler AddinStartupComplete;

        public virtual IContainer GetContainer() => container ?? (container = new Container());

        // What Outlook's OnConnection does: hands over the application, ADX connects its components and initializes.
        public void OnConnection(object application)
        {
            HostApplication = application;
            foreach (var events in GetContainer().Components.OfType<ADXOutlookAppEvents>())
                events.Connect((StandInApplication)application);
            AddinInitialize?.Invoke(this, EventArgs.Empty);
        }

        public void OnStartupComplete() => AddinStartupComplete?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// This stub always writes under HKEY_CURRENT_USER and ignores RegisterForAllUsers, unlike
        /// Add-in Express, which registers under HKEY_LOCAL_MACHINE when RegisterForAllUsers is
        /// set.
        /// </summary>
        public static void ADXRegister(Type t)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(AddinKey(t)))
            {
                key.SetValue("LoadBehavior", 3);
                key.SetValue("FriendlyName", t.Name);
            }
        }

        public static void ADXUnregister(Type t) => Registry.CurrentUser.DeleteSubKeyTree(AddinKey(t), false);

        static string AddinKey(Type t) => @"Software\Microsoft\Office\Outlook\Addins\" + (t.GetCustomAttribute<ProgIdAttribute>()?.Value ?? t.FullName);

        /// <summary>
        /// The body is empty in this stub; in Add-in Express this removes the add-in's command bar
        /// controls from the host application.
        /// </summary>
        public virtual void UninstallControls() { }

        // The window that shows an Outlook explorer or inspector is the form the host tagged with it.
        public IntPtr GetOutlookWindowHandle(object window) =>
            Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Tag != null && f.Tag == window)?.Handle ?? IntPtr.Zero;
    }

    public class ADXOutlookAppEvents : Component
    {
        public ADXOutlookAppEvents(IContainer container) { container.Add(this); }

        public class HandledOutlookEvents
        {
            public HandledOutlookEvents(bool items, bool folders) { }
        }

        public HandledOutlookEvents HandleEvents { get; set; }

        public event ADXOlItemSend_EventHandler ItemSend;
        public event ADXOlInspector_EventHandler InspectorActivate;
        public event ADXOlExplorer_EventHandler ExplorerFolderSwitch;
        public event ADXOlExplorerBeforeViewSwitch_EventHandler ExplorerBeforeViewSwitch;
        public event ADXOlExplorer_EventHandler ExplorerSelectionChange;

        internal void Connect(StandInApplication app)
        {
            app.ItemSend += (object item, ref bool cancel) =>
            {
                var e = new ADXOlItemSendEventArgs(item, cancel);
                ItemSend?.Invoke(this, e);
                cancel = e.Cancel;
            };
            app.InspectorOpened += i => InspectorActivate?.Invoke(this, i, (i.CurrentItem as StandInItem)?.Folder?.Name ?? "");
            app.Explorer.FolderSwitch += () => ExplorerFolderSwitch?.Invoke(this, app.Explorer);
            app.Explorer.SelectionChange += () => ExplorerSelectionChange?.Invoke(this, app.Explorer);
        }
    }

    public class ADXRibbonButton : Component
    {
        bool pressed;

        public ADXRibbonButton(IContainer container) { container.Add(this); }

        public string Caption { get; set; }
        public string Id { get; set; }
        public Color ImageTransparentColor { get; set; }
        public ADXRibbons Ribbons { get; set; }
        public ADXRibbonXControlSize Size { get; set; }
        public bool ToggleButton { get; set; }
        public bool Enabled { get; set; } = true;

        public event ADXRibbonOnAction_EventHandler OnClick;

        // Office's click on the button in the ribbon of the given explorer or inspector.
        public void Click(object context)
        {
            if (ToggleButton) pressed = !pressed;
            OnClick?.Invoke(this, new RibbonControl { Context = context }, pressed);
        }
    }

    public class ADXBackstageFastCommandButton : Component
    {
        public ADXBackstageFastCommandButton(IContainer container) { container.Add(this); }

        public string Caption { get; set; }
        public string Id { get; set; }
        public int Image { get; set; }
        public ImageList ImageList { get; set; }
        public Color ImageTransparentColor { get; set; }
        public ADXRibbons Ribbons { get; set; }

        public event ADXRibbonOnClick_EventHandler OnClick;

        public void Click(object context) => OnClick?.Invoke(this, new RibbonControl { Context = context });
    }

    public class ADXBackstageView : Component
    {
        public ADXBackstageView(IContainer container) { container.Add(this); }

        public List<Component> Controls { get; } = new List<Component>();
        public string Id { get; set; }
        public ADXRibbons Ribbons { get; set; }
    }

    public class ADXContextMenu : Component
    {
        public ADXContextMenu(IContainer container) { container.Add(this); }

        public string CommandBarName { get; set; }
        public string CommandBarTag { get; set; }
        public ADXOfficeHostApp SupportedApp { get; set; }
        public ADXOfficeHostApp SupportedApps { get; set; }
        public bool Temporary { get; set; }
        public int UpdateCounter { get; set; }
    }

    public class ADXCommandBarButton : Component
    {
        public bool Enabled { get; set; } = true;
    }
}
