// Stand-in for Add-in Express (AddinExpress.OL): the Outlook forms manager, its items and the form class that src/ uses.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using AddinExpress.MSO;
using OutlookStandIn;

namespace AddinExpress.OL
{
    public enum ADXOlCachingStrategy { None, OneInstanceForAllFolders }
    public enum ADXOlExplorerLayout { Unknown, DockRight }
    public enum ADXOlInspectorLayout { Unknown, BottomSubpane }
    [Flags] public enum ADXOlExplorerItemTypes { olMailItem = 1, olAppointmentItem = 2 }
    [Flags] public enum ADXOlInspectorItemTypes { olAppointmentItem = 1, olContactItem = 2, olMeetingItem = 4 }
    [Flags]
    public enum ADXOlExplorerAllowedDropRegions
    {
        FolderView = 1, WebViewPane = 2, RightSubpane = 4, LeftSubpane = 8, TopSubpane = 0x10, BottomSubpane = 0x20,
        ReadingPane = 0x40, RightReadingPane = 0x80, BottomReadingPane = 0x100, NavigationPane = 0x200,
        BottomNavigationPane = 0x400, TodoBar = 0x800, BottomTodoBar = 0x1000, DockRight = 0x2000, DockLeft = 0x4000,
        DockTop = 0x8000, DockBottom = 0x10000
    }

    /// <summary>
    /// Unlike the Add-in Express forms manager, which creates and embeds the forms named by its
    /// items, this one only keeps the Items list and forwards new inspectors; the host program
    /// reads Items and creates, shows and hides the forms itself.
    /// </summary>
    public class ADXOlFormsManager : Component
    {
        public ADXOlFormsManager(IContainer container) { container.Add(this); }

        public delegate void NewInspector_EventHandler(object inspectorObj);

        public List<ADXOlFormsCollectionItem> Items { get; } = new List<ADXOlFormsCollectionItem>();

        public event NewInspector_EventHandler ADXNewInspector;

        public void SetOwner(ADXAddinModule owner)
        {
            owner.AddinInitialize += (s, e) =>
                ((StandInApplication)owner.HostApplication).InspectorOpened += i => ADXNewInspector?.Invoke(i);
        }
    }

    public class ADXOlFormsCollectionItem : Component
    {
        public ADXOlFormsCollectionItem(IContainer container) { container.Add(this); }

        public bool AlwaysShowHeader { get; set; }
        public ADXOlCachingStrategy Cached { get; set; }
        public bool CloseButton { get; set; }
        public bool Enabled { get; set; } = true;
        public ADXOlExplorerAllowedDropRegions ExplorerAllowedDropRegions { get; set; }
        public ADXOlExplorerItemTypes ExplorerItemTypes { get; set; }
        public ADXOlExplorerLayout ExplorerLayout { get; set; }
        public string FolderName { get; set; }
        public string FormClassName { get; set; }
        public ADXOlInspectorItemTypes InspectorItemTypes { get; set; }
        public ADXOlInspectorLayout InspectorLayout { get; set; }
        public bool IsDragDropAllowed { get; set; }
        public bool IsHiddenStateAllowed { get; set; }
        public bool UseOfficeThemeForBackground { get; set; }
    }

    public class ADXOlForm : Form
    {
        object explorerObj;

        public delegate void ADXSelectionChangeEventHandler();
        public delegate void ADXBeforeFormShowEventHandler();
        public delegate void ADXAfterFormHideEventHandler(object sender, ADXAfterFormHideEventArgs e);

        public class ADXAfterFormHideEventArgs : EventArgs { }

        public event ADXSelectionChangeEventHandler ADXSelectionChange;
        public event ADXBeforeFormShowEventHandler ADXBeforeFormShow;
        public event ADXAfterFormHideEventHandler ADXAfterFormHide;

        // The explorer the form is shown in; its selection changes reach the form.
        public object ExplorerObj
        {
            get => explorerObj;
            set
            {
                explorerObj = value;
                if (value is StandInExplorer explorer) explorer.SelectionChange += () => ADXSelectionChange?.Invoke();
            }
        }

        public object InspectorObj { get; set; }

        /// <summary>
        /// Here the show and hide events come only from Visible changes of an ordinary top-level
        /// window, not from Outlook panes; setting the state a form already has raises neither
        /// event.
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            var wasVisible = Visible;
            if (value && !wasVisible) ADXBeforeFormShow?.Invoke();
            base.SetVisibleCore(value);
            if (!value && wasVisible) ADXAfterFormHide?.Invoke(this, new ADXAfterFormHideEventArgs());
        }
    }
}
