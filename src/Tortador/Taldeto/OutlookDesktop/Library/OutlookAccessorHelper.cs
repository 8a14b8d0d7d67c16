/*
 * Locates Outlook MAPI folders by name under a given folder, either among its direct children,
 * along a backslash-separated path, or anywhere in its subtree. Names are compared ordinally and
 * case-insensitively, and the first match wins. Each lookup returns null when nothing matches or
 * Outlook throws, and it logs the outcome through TaldetoGlobal.LogMessage. GetFolderByPath builds
 * on GetSubFolderByName, one path segment per call.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;
using Exception = System.Exception;

namespace Tortador.Taldeto.OutlookDesktop.Library
{
    internal class OutlookAccessorHelper
    {
        private const string classname = "OutlookAccessorHelper";

        /// <summary>
        /// Scans only the direct children of parentFolder. An exception while enumerating is logged
        /// and yields null, so callers cannot tell a failure from a missing folder.
        /// </summary>
        public static MAPIFolder GetSubFolderByName(MAPIFolder parentFolder, string folderName)
        {
            MAPIFolder result = null;

            TaldetoGlobal.LogMessage(string.Format("{0}.{1}() searching for folder = {2}", classname, "GetSubFolderByName", folderName));

            try
            {
                foreach (MAPIFolder subFolder in parentFolder.Folders)
                {
                    if (subFolder.Name.Equals(folderName, StringComparison.OrdinalIgnoreCase))
                    {
                        result = subFolder;
                        // Stopping at the first match means duplicate names resolve to whichever
                        // one Outlook enumerates first.
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                TaldetoGlobal.LogMessage(string.Format("ERROR: ClsTaldetoConfiguration.GetFolderByName Failed. Msg={0}", ex.Message));
                TaldetoGlobal.LogMessage(ex.StackTrace);
            }

            if (result == null)
            {
                TaldetoGlobal.LogMessage(string.Format("ClsTaldetoConfiguration.GetFolderByName() folder not found = {0}", folderName));
            }
            else
            {
                TaldetoGlobal.LogMessage(string.Format("ClsTaldetoConfiguration.GetFolderByName() folder found = {0}", folderName));
            }

            return result;
        }

        /// <summary>
        /// Walks folderPath, such as \CRM\Tracked, down from rootFolder one segment at a time
        /// with GetSubFolderByName. Returns null when a segment is missing.
        /// </summary>
        public static MAPIFolder GetFolderByPath(MAPIFolder rootFolder, string folderPath)
        {
            MAPIFolder folder = rootFolder;
            // RemoveEmptyEntries ignores leading, trailing or doubled backslashes, so
            // "\CRM\\Tracked\" walks CRM then Tracked. An empty path returns rootFolder itself.
            foreach (string folderName in folderPath.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                folder = GetSubFolderByName(folder, folderName);
                if (folder == null)
                    break;
            }
            return folder;
        }


        /// <summary>
        /// Searches the whole subtree below rootFolder, whose own name is never compared. All
        /// children of one folder are checked before any of them is descended into, and those that
        /// have subfolders are pushed to be visited later.
        /// </summary>
        public static MAPIFolder GetFolderByName(MAPIFolder rootFolder, string folderName)
        {
            MAPIFolder result = null;

            TaldetoGlobal.LogMessage(string.Format("ClsTaldetoConfiguration.GetFolderByName() searching for folder = {0}", folderName));

            try
            {
                Stack<MAPIFolder> searchFolder = new Stack<MAPIFolder>();
                MAPIFolder folder = rootFolder;

                bool isSearching = true;
                while (isSearching)
                {
                    foreach (MAPIFolder subFolder in folder.Folders)
                    {
                        if (subFolder.Name.Equals(folderName, StringComparison.OrdinalIgnoreCase))
                        {
                            result = subFolder;
                            // Emptying the stack and clearing isSearching make the check below
                            // take its else branch, so the outer loop ends too.
                            searchFolder.Clear();
                            isSearching = false;
                            break;
                        }
                        else
                        {
                            // Leaf folders are not pushed, because their names were just compared
                            // and they have no children to scan.
                            if (subFolder.Folders.Count > 0)
                            {
                                searchFolder.Push(subFolder);
                            }
                        }
                    }

                    // The stack is last-in first-out: if children A and C are pushed in that
                    // order, C's subtree is searched before A's, so a name found in both resolves
                    // to C's copy.
                    if (searchFolder.Count > 0)
                    {
                        folder = searchFolder.Pop();
                    }
                    else
                        isSearching = false;
                }

            }
            catch (Exception ex)
            {
                // Any failure abandons the whole search rather than skipping one folder, and the
                // method then returns null.
                TaldetoGlobal.LogMessage(string.Format("ERROR: ClsTaldetoConfiguration.GetFolderByName Failed. Msg={0}", ex.Message));
                TaldetoGlobal.LogMessage(ex.StackTrace);
            }

            if (result == null)
            {
                TaldetoGlobal.LogMessage(string.Format("ClsTaldetoConfiguration.GetFolderByName() folder not found = {0}", folderName));
            }
            else
            {
                TaldetoGlobal.LogMessage(string.Format("ClsTaldetoConfiguration.GetFolderByName() folder found = {0}", folderName));
            }

            return result;
        }
    }
}
