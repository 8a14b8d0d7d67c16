// Stand-in for Outlook: in-memory items (mail, contact, task, appointment, meeting), their properties and recipients.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Microsoft.Office.Interop.Outlook;

namespace OutlookStandIn
{
    public abstract class StandInItem
    {
        internal StandInApplication App;
        List<StandInProperty> named = new List<StandInProperty>();
        Dictionary<string, object> mapi = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public abstract string Kind { get; }
        public string EntryID { get; private set; } = "";
        public string Subject { get; set; } = "";
        public string Categories { get; set; } = "";
        public bool UnRead { get; set; }
        public string MessageClass { get; internal set; }
        public int Size { get; internal set; }
        StandInRecipient sender;
        public string SenderEmailType => sender?.Type ?? "";
        public string SenderEmailAddress => sender?.Address ?? "";
        public AddressEntry Sender => sender;
        public Recipients Recipients { get; } = new StandInRecipients();
        public Attachments Attachments { get; internal set; } = new StandInAttachments(0);
        /// <summary>
        /// ItemProperties here holds only the item's named values, without the built-in properties
        /// such as Subject that Outlook lists in it.
        /// </summary>
        public ItemProperties ItemProperties => new StandInProperties(named);
        public UserProperties UserProperties => new StandInProperties(named);
        public PropertyAccessor PropertyAccessor => new StandInPropertyAccessor(mapi);
        public IEnumerable<KeyValuePair<string, object>> NamedValues => named.Select(p => new KeyValuePair<string, object>(p.Name, p.Value));
        public StandInFolder Folder { get; private set; }

        /// <summary>
        /// Any item not yet in a folder goes to Drafts here, whatever its kind; Outlook saves a new
        /// contact, task or appointment to that kind's own default folder.
        /// </summary>
        public void Save()
        {
            if (Folder == null)
                Move(App.Session.GetDefaultFolder(OlDefaultFolders.olFolderDrafts));
        }

        public void Send()
        {
            var cancel = false;
            App.OnItemSend(this, ref cancel);
            if (!cancel && this is StandInMail mail)
                Move(mail.SaveSentMessageFolder);
        }

        /// <summary>
        /// Returns this same object, where Outlook returns the moved item as a new object; the
        /// EntryID is set only on the first move and kept through later ones.
        /// </summary>
        public object Move(MAPIFolder DestFldr)
        {
            Folder?.Contents.Remove(this);
            Folder = (StandInFolder)DestFldr;
            Folder.Contents.Add(this);
            if (EntryID == "")
                EntryID = Guid.NewGuid().ToString("N").ToUpperInvariant();
            return this;
        }

        public object Copy()
        {
            var copy = (StandInItem)MemberwiseClone();
            copy.named = named.Select(p => new StandInProperty(p.Name) { Value = p.Value }).ToList();
            copy.mapi = new Dictionary<string, object>(mapi, StringComparer.OrdinalIgnoreCase);
            copy.EntryID = "";
            copy.Folder = null;
            if (Folder != null)
                copy.Move(Folder);
            return copy;
        }

        internal static StandInItem Load(StandInApplication app, XElement e)
        {
            StandInItem item;
            switch (e.Name.LocalName)
            {
                case "mail": item = new StandInMail(); break;
                case "contact": item = new StandInContact { Email1Address = Attr(e, "email1"), Email2Address = Attr(e, "email2"), Email3Address = Attr(e, "email3") }; break;
                case "task": item = new StandInTask(); break;
                case "appointment": item = new StandInAppointment(); break;
                case "meeting": item = new StandInMeeting(); break;
                default: throw new FormatException("Unknown item element <" + e.Name + ">");
            }
            item.App = app;
            item.Subject = Attr(e, "subject");
            item.Categories = Attr(e, "categories");
            item.UnRead = (bool?)e.Attribute("unread") ?? false;
            item.Size = (int?)e.Attribute("size") ?? 0;
            item.Attachments = new StandInAttachments((int?)e.Attribute("attachments") ?? 0);
            if (e.Attribute("messageClass") != null)
                item.MessageClass = Attr(e, "messageClass");
            if (e.Attribute("from") != null)
                item.sender = new StandInRecipient(Attr(e, "from"), (string)e.Attribute("fromType") ?? "SMTP", (string)e.Attribute("fromSmtp"), null);
            foreach (var r in e.Elements("recipient"))
                ((StandInRecipients)item.Recipients).Add(new StandInRecipient(Attr(r, "address"), (string)r.Attribute("type") ?? "SMTP", (string)r.Attribute("smtp"), (int?)r.Attribute("flags")));
            foreach (var p in e.Elements("property"))
                item.mapi[Attr(p, "name")] = PropertyValue(Attr(p, "name"), Attr(p, "value"));
            return item;
        }

        internal static string Attr(XElement e, string name) => (string)e.Attribute(name) ?? "";

        // The MAPI type is the schema name's last four hex digits, as in ".../0x0000001F" or ".../00230102".
        static object PropertyValue(string schemaName, string value)
        {
            switch (schemaName.Substring(schemaName.Length - 4).ToUpperInvariant())
            {
                case "0003": return int.Parse(value, CultureInfo.InvariantCulture);
                case "000B": return bool.Parse(value);
                case "0102": return Enumerable.Range(0, value.Length / 2).Select(i => Convert.ToByte(value.Substring(i * 2, 2), 16)).ToArray();
                // Other types, such as PT_SYSTIME dates, stay the string from the file, where
                // Outlook's PropertyAccessor returns a DateTime.
                default: return value;
            }
        }
    }

    public class StandInMail : StandInItem, MailItem
    {
        MAPIFolder saveSent;
        public StandInMail() { MessageClass = "IPM.Note"; }
        public override string Kind => "mail";
        public MAPIFolder SaveSentMessageFolder
        {
            get => saveSent ?? App.Session.GetDefaultFolder(OlDefaultFolders.olFolderSentMail);
            set => saveSent = value;
        }
    }

    public class StandInContact : StandInItem, ContactItem
    {
        public StandInContact() { MessageClass = "IPM.Contact"; }
        public override string Kind => "contact";
        public string Email1Address { get; internal set; }
        public string Email2Address { get; internal set; }
        public string Email3Address { get; internal set; }
    }

    public class StandInTask : StandInItem, TaskItem
    {
        public StandInTask() { MessageClass = "IPM.Task"; }
        public override string Kind => "task";
    }

    public class StandInAppointment : StandInItem, AppointmentItem
    {
        public StandInAppointment() { MessageClass = "IPM.Appointment"; }
        public override string Kind => "appointment";
    }

    public class StandInMeeting : StandInItem, MeetingItem
    {
        public StandInMeeting() { MessageClass = "IPM.Schedule.Meeting.Request"; }
        public override string Kind => "meeting";
    }

    class StandInProperty : ItemProperty, UserProperty
    {
        internal readonly string Name;
        public StandInProperty(string name) { Name = name; }
        public object Value { get; set; } = "";
    }

    // ItemProperties and UserProperties of one item: the same named values.
    class StandInProperties : ItemProperties, UserProperties
    {
        readonly List<StandInProperty> list;
        public StandInProperties(List<StandInProperty> list) { this.list = list; }

        public ItemProperty this[object Index] => list.Find(p => string.Equals(p.Name, Index as string, StringComparison.OrdinalIgnoreCase));
        UserProperty UserProperties.this[object Index] => (StandInProperty)this[Index];

        /// <summary>
        /// Type, AddToFolderFields and DisplayFormat are ignored, and a new value starts as an
        /// empty string whatever the type; Outlook creates the property with the given type.
        /// </summary>
        public ItemProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields, object DisplayFormat)
        {
            var p = (StandInProperty)this[Name];
            if (p == null)
                list.Add(p = new StandInProperty(Name));
            return p;
        }
    }

    class StandInPropertyAccessor : PropertyAccessor
    {
        readonly Dictionary<string, object> values;
        public StandInPropertyAccessor(Dictionary<string, object> values) { this.values = values; }

        public object GetProperty(string SchemaName)
        {
            if (!values.TryGetValue(SchemaName, out var value))
                throw new COMException("The property \"" + SchemaName + "\" is unknown or cannot be found.");
            return value;
        }

        public string BinaryToString(object Value) => BitConverter.ToString((byte[])Value).Replace("-", "");
    }

    class StandInRecipients : List<StandInRecipient>, Recipients
    {
        /// <summary>
        /// Only a 1-based number is taken; a name, which Outlook's Recipients also accepts as an
        /// index, fails the cast.
        /// </summary>
        Recipient Recipients.this[object Index] => this[(int)Index - 1];
    }

    // A recipient and its address entry; for an Exchange address also the Exchange user.
    class StandInRecipient : Recipient, AddressEntry, ExchangeUser
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public StandInRecipient(string address, string type, string smtp, int? flags)
        {
            Address = address;
            Type = type;
            PrimarySmtpAddress = smtp ?? address;
            props["http://schemas.microsoft.com/mapi/proptag/0x39FE001E"] = PrimarySmtpAddress;
            if (flags != null)
                props["http://schemas.microsoft.com/mapi/proptag/0x5FFD0003"] = flags.Value;
        }

        public string Address { get; }
        public string Type { get; }
        public string PrimarySmtpAddress { get; }
        public AddressEntry AddressEntry => this;
        public PropertyAccessor PropertyAccessor => new StandInPropertyAccessor(props);
        public OlAddressEntryUserType AddressEntryUserType => Type == "EX" ? OlAddressEntryUserType.olExchangeUserAddressEntry : OlAddressEntryUserType.olSmtpAddressEntry;
        public ExchangeUser GetExchangeUser() => Type == "EX" ? this : null;
    }

    class StandInAttachments : Attachments
    {
        public StandInAttachments(int count) { Count = count; }
        public int Count { get; }
    }
}
