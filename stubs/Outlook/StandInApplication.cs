// Stand-in for Outlook: the in-memory Outlook application, its session, explorer and inspector, and the mailbox file loader.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Office.Interop.Outlook;

namespace OutlookStandIn
{
    public delegate void ItemSendHandler(object item, ref bool cancel);

    public class StandInApplication : _Application
    {
        StandInSession session;

        public StandInExplorer Explorer { get; private set; }
        public StandInInspector Inspector { get; private set; }
        public StandInFolder Root { get; private set; }
        public event Action<StandInInspector> InspectorOpened;
        public event ItemSendHandler ItemSend;

        /// <summary>
        /// The version is fixed here, whatever Outlook is installed.
        /// </summary>
        public string Version => "16.0.0.0";
        public NameSpace Session => session;
        public Explorer ActiveExplorer() => Explorer;
        public Inspector ActiveInspector() => Inspector;
        /// <summary>
        /// Outlook gives the foremost window; here an open inspector always wins over the explorer.
        /// </summary>
        public object ActiveWindow() => (object)Inspector ?? Explorer;

        // <mailbox store= user= address= exchangeVersion= show=> holding nested <folder name=> with items, see example-mailbox.xml.
        public static StandInApplication LoadMailbox(string xmlPath)
        {
            var x = XElement.Load(xmlPath);
            var app = new StandInApplication();
            var address = StandInItem.Attr(x, "address");
            var store = (string)x.Attribute("store") ?? address;
            app.session = new StandInSession(app, StandInItem.Attr(x, "exchangeVersion"),
                new StandInRecipient("/o=" + store + "/cn=Recipients/cn=" + StandInItem.Attr(x, "user"), "EX", address, null));
            app.Root = new StandInFolder(app, store, null);
            foreach (var name in new[] { "Inbox", "Sent Items", "Deleted Items", "Drafts" })
                new StandInFolder(app, name, app.Root);
            app.Load(app.Root, x);
            app.Explorer = new StandInExplorer(app, app.FindFolder((string)x.Attribute("show") ?? "Inbox"));
            return app;
        }

        void Load(StandInFolder folder, XElement x)
        {
            foreach (var e in x.Elements())
                if (e.Name == "folder")
                    Load(folder.SubFolders.FirstOrDefault(f => f.Name == (string)e.Attribute("name")) ?? new StandInFolder(this, (string)e.Attribute("name"), folder), e);
                else
                    StandInItem.Load(this, e).Move(folder);
        }

        public StandInFolder FindFolder(string path)
        {
            var folder = Root;
            foreach (var name in path.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
                if ((folder = folder?.SubFolders.FirstOrDefault(f => f.Name.Equals(name, StringComparison.OrdinalIgnoreCase))) == null)
                    return null;
            return folder;
        }

        public StandInItem CreateMail(string to, string subject)
        {
            var mail = new StandInMail { App = this, Subject = subject };
            ((StandInRecipients)mail.Recipients).Add(new StandInRecipient(to, "SMTP", null, null));
            return mail;
        }

        /// <summary>
        /// Outlook can hold many inspectors; here opening one replaces the single Inspector, and
        /// closing only clears it.
        /// </summary>
        public StandInInspector OpenInspector(object item)
        {
            Inspector = new StandInInspector(item);
            InspectorOpened?.Invoke(Inspector);
            return Inspector;
        }

        public void CloseInspector() => Inspector = null;

        internal void OnItemSend(object item, ref bool cancel) => ItemSend?.Invoke(item, ref cancel);
    }

    class StandInSession : NameSpace, Store
    {
        readonly StandInApplication app;

        public StandInSession(StandInApplication app, string exchangeVersion, Recipient currentUser)
        {
            this.app = app;
            ExchangeMailboxServerVersion = exchangeVersion;
            CurrentUser = currentUser;
        }

        public Recipient CurrentUser { get; }
        public string ExchangeMailboxServerVersion { get; }
        public Store DefaultStore => this;
        public MAPIFolder GetRootFolder() => app.Root;

        /// <summary>
        /// Every folder type other than the three named cases gives Drafts here, unlike Outlook,
        /// which returns each type's own folder.
        /// </summary>
        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            switch (FolderType)
            {
                case OlDefaultFolders.olFolderInbox: return app.FindFolder("Inbox");
                case OlDefaultFolders.olFolderSentMail: return app.FindFolder("Sent Items");
                case OlDefaultFolders.olFolderDeletedItems: return app.FindFolder("Deleted Items");
                default: return app.FindFolder("Drafts");
            }
        }
    }

    public class StandInExplorer : Explorer
    {
        readonly StandInApplication app;
        readonly StandInSelection selection = new StandInSelection();

        internal StandInExplorer(StandInApplication app, StandInFolder folder)
        {
            this.app = app;
            CurrentFolder = folder;
        }

        public event Action SelectionChange;
        public event Action FolderSwitch;
        public MAPIFolder CurrentFolder { get; private set; }
        public Selection Selection => selection;
        public NameSpace Session => app.Session;

        public void SwitchFolder(StandInFolder f)
        {
            CurrentFolder = f;
            selection.Clear();
            FolderSwitch?.Invoke();
        }

        public void Select(params object[] items)
        {
            selection.Clear();
            selection.AddRange(items);
            SelectionChange?.Invoke();
        }

        class StandInSelection : List<object>, Selection
        {
            object Selection.this[object Index] => this[(int)Index - 1];
        }
    }

    public class StandInInspector : Inspector
    {
        internal StandInInspector(object item) { CurrentItem = item; }
        public object CurrentItem { get; }
    }
}
