// Stand-in for Outlook: an in-memory mail folder with its subfolders and items.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;

namespace OutlookStandIn
{
    public class StandInFolder : MAPIFolder
    {
        readonly StandInApplication app;
        readonly StandInFolders folders = new StandInFolders();
        readonly StandInItems items = new StandInItems();
        StandInFolder parent;

        internal StandInFolder(StandInApplication app, string name, StandInFolder parent)
        {
            this.app = app;
            Name = name;
            this.parent = parent;
            parent?.folders.Add(this);
        }

        public string Name { get; }
        public string FolderPath => parent == null ? @"\\" + Name : parent.FolderPath + @"\" + Name;
        public string FullFolderPath => FolderPath;
        public object Parent => (object)parent ?? app.Session;
        public Folders Folders => folders;
        public Items Items => items;
        public IList<StandInItem> Contents => items;
        public IList<StandInFolder> SubFolders => folders;

        // As in Outlook, a deleted folder goes to Deleted Items, and is gone when deleted from there.
        public void Delete()
        {
            var bin = (StandInFolder)app.Session.GetDefaultFolder(OlDefaultFolders.olFolderDeletedItems);
            parent.folders.Remove(this);
            for (var f = parent; f != null; f = f.parent)
                if (f == bin)
                    return;
            bin.folders.Add(this);
            parent = bin;
        }

        class StandInFolders : List<StandInFolder>, Folders
        {
            MAPIFolder Folders.this[object Index] => Index is int i ? this[i - 1]
                : Find(f => f.Name.Equals((string)Index, StringComparison.OrdinalIgnoreCase)) ?? throw new COMException("An object could not be found.");
        }

        class StandInItems : List<StandInItem>, Items { }
    }
}
