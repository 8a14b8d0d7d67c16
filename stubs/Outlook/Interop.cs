// Stand-in for Outlook: the Microsoft.Office.Interop.Outlook types and members that src/ calls.
using System.Collections;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// These enums number their members from zero in declaration order, unlike Outlook, where
    /// olFolderInbox is 6, olFolderDrafts 16, olText 1 and olSmtpAddressEntry 30; numbers stored or
    /// compared therefore differ from Outlook's.
    /// </summary>
    public enum OlDefaultFolders { olFolderDeletedItems, olFolderSentMail, olFolderInbox, olFolderDrafts }
    public enum OlUserPropertyType { olText }
    public enum OlAddressEntryUserType { olExchangeUserAddressEntry, olExchangeRemoteUserAddressEntry, olSmtpAddressEntry }

    public interface _Application
    {
        Explorer ActiveExplorer();
        Inspector ActiveInspector();
        object ActiveWindow();
        string Version { get; }
        NameSpace Session { get; }
    }

    public interface _Explorer
    {
        Selection Selection { get; }
        MAPIFolder CurrentFolder { get; }
        NameSpace Session { get; }
    }

    public interface Explorer : _Explorer { }

    public interface Inspector
    {
        object CurrentItem { get; }
    }

    public interface Selection : IEnumerable
    {
        int Count { get; }
        object this[object Index] { get; }
    }

    public interface NameSpace
    {
        MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType);
        Store DefaultStore { get; }
        Recipient CurrentUser { get; }
        string ExchangeMailboxServerVersion { get; }
    }

    public interface Store
    {
        MAPIFolder GetRootFolder();
    }

    public interface MAPIFolder
    {
        string Name { get; }
        string FolderPath { get; }
        string FullFolderPath { get; }
        object Parent { get; }
        Folders Folders { get; }
        Items Items { get; }
        void Delete();
    }

    public interface Folders : IEnumerable
    {
        int Count { get; }
        MAPIFolder this[object Index] { get; }
    }

    /// <summary>
    /// Outlook's Items collection also offers indexing, sorting and filtering; this one offers only
    /// Count and enumeration.
    /// </summary>
    public interface Items : IEnumerable
    {
        int Count { get; }
    }

    public interface MailItem
    {
        string EntryID { get; }
        string Subject { get; set; }
        string MessageClass { get; }
        int Size { get; }
        string Categories { get; set; }
        bool UnRead { get; set; }
        string SenderEmailType { get; }
        string SenderEmailAddress { get; }
        AddressEntry Sender { get; }
        Recipients Recipients { get; }
        Attachments Attachments { get; }
        ItemProperties ItemProperties { get; }
        UserProperties UserProperties { get; }
        PropertyAccessor PropertyAccessor { get; }
        MAPIFolder SaveSentMessageFolder { get; set; }
        void Save();
        void Send();
        object Move(MAPIFolder DestFldr);
        object Copy();
    }

    public interface ContactItem
    {
        string EntryID { get; }
        string MessageClass { get; }
        string Categories { get; set; }
        string Email1Address { get; }
        string Email2Address { get; }
        string Email3Address { get; }
        Attachments Attachments { get; }
        ItemProperties ItemProperties { get; }
        UserProperties UserProperties { get; }
        PropertyAccessor PropertyAccessor { get; }
        void Save();
    }

    public interface TaskItem
    {
        string EntryID { get; }
        string Categories { get; set; }
        Attachments Attachments { get; }
        ItemProperties ItemProperties { get; }
        UserProperties UserProperties { get; }
        PropertyAccessor PropertyAccessor { get; }
        void Save();
        void Send();
    }

    public interface AppointmentItem
    {
        string EntryID { get; }
        string MessageClass { get; }
        int Size { get; }
        string Categories { get; set; }
        Recipients Recipients { get; }
        Attachments Attachments { get; }
        ItemProperties ItemProperties { get; }
        UserProperties UserProperties { get; }
        PropertyAccessor PropertyAccessor { get; }
        void Save();
        void Send();
    }

    public interface MeetingItem
    {
        string EntryID { get; }
        string MessageClass { get; }
        int Size { get; }
        string Categories { get; set; }
        string SenderEmailType { get; }
        string SenderEmailAddress { get; }
        Recipients Recipients { get; }
        Attachments Attachments { get; }
        ItemProperties ItemProperties { get; }
        UserProperties UserProperties { get; }
        PropertyAccessor PropertyAccessor { get; }
        void Save();
        void Send();
    }

    public interface ItemProperties
    {
        ItemProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields, object DisplayFormat);
        ItemProperty this[object Index] { get; }
    }

    public interface ItemProperty
    {
        object Value { get; set; }
    }

    public interface UserProperties
    {
        UserProperty this[object Index] { get; }
    }

    public interface UserProperty { }

    public interface PropertyAccessor
    {
        object GetProperty(string SchemaName);
        string BinaryToString(object Value);
    }

    public interface Recipients : IEnumerable
    {
        int Count { get; }
        Recipient this[object Index] { get; }
    }

    public interface Recipient
    {
        string Address { get; }
        AddressEntry AddressEntry { get; }
        PropertyAccessor PropertyAccessor { get; }
    }

    public interface AddressEntry
    {
        string Type { get; }
        OlAddressEntryUserType AddressEntryUserType { get; }
        PropertyAccessor PropertyAccessor { get; }
        ExchangeUser GetExchangeUser();
    }

    public interface ExchangeUser
    {
        string PrimarySmtpAddress { get; }
    }

    public interface Attachments
    {
        int Count { get; }
    }
}
