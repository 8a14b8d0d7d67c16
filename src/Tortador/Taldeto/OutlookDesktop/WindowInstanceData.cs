/*
 * Wraps one Outlook mail, contact, task, appointment or meeting item and answers field lookups on
 * it by name. Factory picks the constructor from the item's COM type, and IsItemSupported runs the
 * same five checks without building anything. Each constructor records the entry id, a type name
 * and a tracked flag, and sets up lazy getters for the item's property collections; HasAttachment
 * and the getters later cast ItemDataRef back by type. GetValue serves reserved names, then "@"
 * names read from TaldetoGlobal.SelectedItem, then the item's own properties, and Dispose releases
 * only the collections a lookup actually created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using System.Runtime.InteropServices;
using Tortador.Taldeto.Sdk.Utility;
using Tortador.Library.Utility;
using ExcludeFromCodeCoverage=Tortador.Taldeto.Sdk.Utility.ExcludeFromCodeCoverage;

namespace Tortador.Taldeto.OutlookDesktop
{
    /// <summary>
    /// Per-item state built by Factory. The typed constructors take ownership of the passed item,
    /// and Dispose releases the COM collections that lookups created.
    /// </summary>
    public class WindowInstanceData : IDisposable
    {
        /// <summary>
        /// Sets only the empty ModifiedProperties list and ShouldAllowExternalUrl. Every typed
        /// constructor chains here first; used alone, it leaves all item-related properties null.
        /// </summary>
        public WindowInstanceData()
        {
            ModifiedProperties = new List<ClsCrmData>();
            ShouldAllowExternalUrl = false;
        }

        public WindowInstanceData(Microsoft.Office.Interop.Outlook.MailItem item)
            : this()
        {
            // Important: When initializing with an item, the ownership of the item is taken by this instance.
            // You should never try to release the item after you have passed it here.
            this.ItemDataRef = item;
            // Read once here, so ItemEntryId and GetValue("EntryId") return this value without
            // going back to the item.
            this.ItemEntryId = item.EntryID;
            // The getter methods below run through LazyInit, so a collection is fetched from the
            // item only on first Get, and Dispose can use IsInitialized to decide which ones to
            // release.
            this.ItemProperties = new LazyInit<ItemProperties>(GetMailItemItemProperties);
            this.UserProperties = new LazyInit<UserProperties>(GetMailItemUserProperties);
            this.PropertyAccessor = new LazyInit<PropertyAccessor>(GetMailItemPropertyAccessor);
            // This exact string drives the casts in HasAttachment and is what
            // GetValue("ModuleType") returns.
            this.CurrentObjectTypeName = "email";
            // Computed once from the item's Categories at construction, so a category added later
            // does not change this flag.
            this.HasAlreadyBeenTracked = FindMatchCategoryInString(item.Categories, TaldetoGlobal.Settings.CategoryMail);
        }


        /// <summary>
        /// Each getter casts ItemDataRef to the type its constructor stored, so it is valid only
        /// for instances built by that constructor.
        /// </summary>
        ItemProperties GetMailItemItemProperties()
        {
            return ((MailItem)ItemDataRef).ItemProperties;
        }
        UserProperties GetMailItemUserProperties()
        {
            return ((MailItem)ItemDataRef).UserProperties;
        }
        PropertyAccessor GetMailItemPropertyAccessor()
        {
            return ((MailItem)ItemDataRef).PropertyAccessor;
        }


        public WindowInstanceData(Microsoft.Office.Interop.Outlook.ContactItem item)
            : this()
        {
            // Important: When initializing with an item, the ownership of the item is taken by this instance.
            // You should never try to release the item after you have passed it here.
            this.ItemDataRef = item;
            this.ItemEntryId = item.EntryID;
            this.ItemProperties = new LazyInit<ItemProperties>(GetContactItemItemProperties);
            this.UserProperties = new LazyInit<UserProperties>(GetContactItemUserProperties);
            this.PropertyAccessor = new LazyInit<PropertyAccessor>(GetContactItemPropertyAccessor);
            this.CurrentObjectTypeName = "contact";
            this.HasAlreadyBeenTracked = FindMatchCategoryInString(item.Categories, TaldetoGlobal.Settings.CategoryContact);
        }

        ItemProperties GetContactItemItemProperties()
        {
            return ((ContactItem)ItemDataRef).ItemProperties;
        }
        UserProperties GetContactItemUserProperties()
        {
            return ((ContactItem)ItemDataRef).UserProperties;
        }
        PropertyAccessor GetContactItemPropertyAccessor()
        {
            return ((ContactItem)ItemDataRef).PropertyAccessor;
        }

        public WindowInstanceData(Microsoft.Office.Interop.Outlook.TaskItem item)
            : this()
        {
            // Important: When initializing with an item, the ownership of the item is taken by this instance.
            // You should never try to release the item after you have passed it here.
            this.ItemDataRef = item;
            this.ItemEntryId = item.EntryID;
            this.ItemProperties = new LazyInit<ItemProperties>(GetTaskItemItemProperties);
            this.UserProperties = new LazyInit<UserProperties>(GetTaskItemUserProperties);
            this.PropertyAccessor = new LazyInit<PropertyAccessor>(GetTaskItemPropertyAccessor);
            this.CurrentObjectTypeName = "task";
            this.HasAlreadyBeenTracked = FindMatchCategoryInString(item.Categories, TaldetoGlobal.Settings.CategoryTask);
        }

        ItemProperties GetTaskItemItemProperties()
        {
            return ((TaskItem)ItemDataRef).ItemProperties;
        }
        UserProperties GetTaskItemUserProperties()
        {
            return ((TaskItem)ItemDataRef).UserProperties;
        }
        PropertyAccessor GetTaskItemPropertyAccessor()
        {
            return ((TaskItem)ItemDataRef).PropertyAccessor;
        }

        public WindowInstanceData(Microsoft.Office.Interop.Outlook.AppointmentItem item)
            : this()
        {
            // Important: When initializing with an item, the ownership of the item is taken by this instance.
            // You should never try to release the item after you have passed it here.
            this.ItemDataRef = item;
            this.ItemEntryId = item.EntryID;
            this.ItemProperties = new LazyInit<ItemProperties>(GetAppointmentItemItemProperties);
            this.UserProperties = new LazyInit<UserProperties>(GetAppointmentItemUserProperties);
            this.PropertyAccessor = new LazyInit<PropertyAccessor>(GetAppointmentItemPropertyAccessor);
            this.CurrentObjectTypeName = "appointment";
            this.HasAlreadyBeenTracked = FindMatchCategoryInString(item.Categories, TaldetoGlobal.Settings.CategoryAppointment);
        }

        ItemProperties GetAppointmentItemItemProperties()
        {
            return ((AppointmentItem)ItemDataRef).ItemProperties;
        }
        UserProperties GetAppointmentItemUserProperties()
        {
            return ((AppointmentItem)ItemDataRef).UserProperties;
        }
        PropertyAccessor GetAppointmentItemPropertyAccessor()
        {
            return ((AppointmentItem)ItemDataRef).PropertyAccessor;
        }

        public WindowInstanceData(Microsoft.Office.Interop.Outlook.MeetingItem item)
            : this()
        {
            // Important: When initializing with an item, the ownership of the item is taken by this instance.
            // You should never try to release the item after you have passed it here.
            this.ItemDataRef = item;
            this.ItemEntryId = item.EntryID;
            this.ItemProperties = new LazyInit<ItemProperties>(GetMeetingItemItemProperties);
            this.UserProperties = new LazyInit<UserProperties>(GetMeetingItemUserProperties);
            this.PropertyAccessor = new LazyInit<PropertyAccessor>(GetMeetingItemPropertyAccessor);
            this.CurrentObjectTypeName = "meeting";
            // Meetings are matched against the appointment category setting, the same one the
            // appointment constructor uses.
            this.HasAlreadyBeenTracked = FindMatchCategoryInString(item.Categories, TaldetoGlobal.Settings.CategoryAppointment);
        }

        ItemProperties GetMeetingItemItemProperties()
        {
            return ((MeetingItem)ItemDataRef).ItemProperties;
        }
        UserProperties GetMeetingItemUserProperties()
        {
            return ((MeetingItem)ItemDataRef).UserProperties;
        }
        PropertyAccessor GetMeetingItemPropertyAccessor()
        {
            return ((MeetingItem)ItemDataRef).PropertyAccessor;
        }

        /// <summary>
        /// Every constructor starts this as an empty list.
        /// </summary>
        internal List<ClsCrmData> ModifiedProperties { get; private set; }

        internal LazyInit<ItemProperties> ItemProperties { get; private set; }
        internal LazyInit<UserProperties> UserProperties { get; private set; }
        internal LazyInit<PropertyAccessor> PropertyAccessor { get; private set; }
        internal String ItemEntryId { get; private set; }
        internal String CurrentObjectTypeName { get; private set; }
        internal bool HasAlreadyBeenTracked { get; private set; }
        /// <summary>
        /// GetValue reports this as "True" or "False" for the name isAttachmentChecked.
        /// </summary>
        internal bool ShouldSaveAttachmentOnProcessing { get; set; }
        internal bool ShouldAllowExternalUrl { get; set; }

        /// <summary>
        /// The wrapped COM item as passed to the constructor; its runtime type matches
        /// CurrentObjectTypeName.
        /// </summary>
        internal Object ItemDataRef { get; private set; }

        /// <summary>
        /// Null until HasAttachment first reads a count; after that, the cached answer is returned.
        /// </summary>
        private bool? _hasAttachment;
        public bool HasAttachment
        {
            get
            {
                // Optimization:
                // Cache for faster performance.
                // Not a thread-safe operation
                if (_hasAttachment.HasValue)
                {
                    return _hasAttachment.Value;
                }

                // CurrentObjectTypeName decides the cast, and exactly one branch matches for an
                // instance built by a typed constructor.
                Attachments attachments = null;
                if (CurrentObjectTypeName == "email")
                {
                    attachments = ((MailItem)ItemDataRef).Attachments;
                }
                if (CurrentObjectTypeName == "contact")
                {
                    attachments = ((ContactItem)ItemDataRef).Attachments;
                }

                if (CurrentObjectTypeName == "task")
                {
                    attachments = ((TaskItem)ItemDataRef).Attachments;
                }
                if (CurrentObjectTypeName == "appointment")
                {
                    attachments = ((AppointmentItem)ItemDataRef).Attachments;
                }
                if (CurrentObjectTypeName == "meeting")
                {
                    attachments = ((MeetingItem)ItemDataRef).Attachments;
                }

                // Reached when no item type is set, as after the parameterless constructor; false
                // is returned without being cached.
                if (attachments == null)
                {
                    return false;
                }
                // The count is cached as a snapshot, so attachments added after the first read do
                // not change the result: 2 attachments give true, 0 give false.
                _hasAttachment = attachments.Count > 0;
                // The collection is released right after its count is read.
                Marshal.ReleaseComObject(attachments);
                return _hasAttachment.Value;
            }
        }

        /// <summary>
        /// Reserved names are tested first, case-insensitively, then "@" names, then the item's own
        /// properties. Every result is a string or null, boxed as object.
        /// </summary>
        public object GetValue(String fieldName)
        {
            // Null or empty names return null before any COM access.
            if (fieldName == null || string.IsNullOrEmpty(fieldName))
            {
                return null;
            }
            String returnValue = null;
            // The reserved name that ClsTaldetoScriptAPI.SetValue stores, matched case-insensitively.
            if (fieldName.Equals("isAttachmentChecked", StringComparison.OrdinalIgnoreCase))
            {
                returnValue = ShouldSaveAttachmentOnProcessing.ToString();
            }
            else if (fieldName.Equals("ModuleType", StringComparison.OrdinalIgnoreCase))
            {
                returnValue = CurrentObjectTypeName;
            }
            else if (fieldName.Equals("HasAttachment", StringComparison.OrdinalIgnoreCase))
            {
                // bool.ToString yields "True" or "False", and the first call may read the
                // attachment count from the item.
                returnValue = this.HasAttachment.ToString();
            }
            else if (fieldName.Equals("EntryId", StringComparison.OrdinalIgnoreCase))
            {
                returnValue = this.ItemEntryId;
            }
            else if (fieldName.StartsWith("@"))
            {
                // The "@" test is case-sensitive and is reached only after no reserved name
                // matched.
                returnValue = GetDocumentPredefinedProperties(fieldName);
            }
            else
            {
                returnValue = GetDocumentProperties(fieldName);
            }
            return returnValue;
        }

        /// <summary>
        /// Tries up to four sources in order: a named MAPI string property, a proptag path, the
        /// user properties and then the item properties. Returns the first string found, or null
        /// when no source gives one.
        /// </summary>
        String GetDocumentProperties(String fieldName)
        {
            if (fieldName == null || string.IsNullOrEmpty(fieldName))
            {
                return null;
            }
            String returnValue = null;
            try
            {
                // GetProperty throws when the property is missing, and ToString throws on a null
                // result, so both cases fall through to the catch.
                returnValue = this.PropertyAccessor.Get().GetProperty("http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/" + fieldName).ToString();
                return returnValue;
            }
            catch (Exception)
            {
                try
                {
                    // A value found here is not returned at once. The user-property step below
                    // replaces it whenever that property exists, even with null if its value is
                    // not a string.
                    returnValue = this.PropertyAccessor.Get().GetProperty("http://schemas.microsoft.com/mapi/proptag/0x0040001F/" + fieldName).ToString();
                }
                catch (Exception)
                {
                }
            }
            ItemProperty itemProperty = null;
            try
            {
                itemProperty = this.UserProperties.Get()[fieldName] as ItemProperty;
                // When no user property is found, returnValue keeps whatever the proptag attempt
                // set, and that value is returned if it is not null.
                if (itemProperty != null)
                {
                    // Non-string values become null through as, so the lookup goes on to
                    // ItemProperties.
                    returnValue = itemProperty.Value as String;
                }
                if (returnValue != null)
                {
                    return returnValue;
                }
            }
            finally
            {
                // This also runs on return, so the property wrapper is released before the value
                // leaves the method; release errors are ignored.
                try
                {
                    if (itemProperty != null)
                    {
                        Marshal.ReleaseComObject(itemProperty);
                    }
                }
                catch
                {
                }
            }
            try
            {
                // Last source: the item's built-in properties, looked up under the same name.
                itemProperty = this.ItemProperties.Get()[fieldName];
                if (itemProperty != null)
                {
                    returnValue = itemProperty.Value as String;
                }
                if (returnValue != null)
                {
                    return returnValue;
                }
            }
            finally
            {
                try
                {
                    if (itemProperty != null)
                    {
                        Marshal.ReleaseComObject(itemProperty);
                    }
                }
                catch
                {
                }
            }
            // Null here means no source held a string value for the name.
            return returnValue;
        }

        /// <summary>
        /// Matches a category as a whole entry of the comma-separated list, as tracking does:
        /// "Red, Taldeto" holds "Taldeto", "Taldeto2" does not.
        /// </summary>
        static bool FindMatchCategoryInString(string categories, string categoryToMatch)
        {
            return TaldetoGlobal.FindTheMatchInString(categories, categoryToMatch);
        }

        String GetDocumentPredefinedProperties(String fieldName)
        {
            String returnValue = null;
            if (!fieldName.StartsWith("@"))
            {
                return null;
            }


            if (fieldName.StartsWith("@MailItem", StringComparison.OrdinalIgnoreCase))
            {
                // Reads from the globally selected item, not ItemDataRef; a selection that is not a
                // MailItem gives null.
                Microsoft.Office.Interop.Outlook.MailItem mailItem = TaldetoGlobal.SelectedItem as MailItem;
                if (mailItem == null)
                {
                    return null;
                }
                // Recipients are read again from the selected item by GetValueMailRecipients.
                if (fieldName.Equals("@MailItem.Recipients", StringComparison.OrdinalIgnoreCase))
                {
                    returnValue = GetValueMailRecipients();
                }
                else if (fieldName.Equals("@MailItem.Sender", StringComparison.OrdinalIgnoreCase))
                {
                    // Any sender type other than "EX" is treated as a plain address and returned
                    // as stored.
                    if (mailItem.SenderEmailType != "EX")//SMTP
                    {
                        returnValue = mailItem.SenderEmailAddress;
                    }
                    else
                    {
                        AddressEntry addressEntry = mailItem.Sender;
                        if (addressEntry != null)
                        {
                            // Exchange user entries are resolved to their primary SMTP address,
                            // and the ExchangeUser is released right after it is read.
                            if (addressEntry.AddressEntryUserType == OlAddressEntryUserType.olExchangeUserAddressEntry
                                || addressEntry.AddressEntryUserType == OlAddressEntryUserType.olExchangeRemoteUserAddressEntry)
                            {
                                ExchangeUser exchangeUser = addressEntry.GetExchangeUser();
                                if (exchangeUser != null)
                                {
                                    returnValue = exchangeUser.PrimarySmtpAddress;
                                }
                                try
                                {
                                    if (exchangeUser != null)
                                    {
                                        Marshal.ReleaseComObject(exchangeUser);
                                    }
                                }
                                catch
                                {
                                }
                            }
                            else
                            {
                                // Other entry types read the same proptag that
                                // GetValueMailRecipients reads for each recipient.
                                PropertyAccessor propertyAccessor = addressEntry.PropertyAccessor;
                                // GetProperty throws if the property is missing; the sender is
                                // then null.
                                try
                                {
                                    returnValue = propertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x39FE001E") as String;
                                }
                                catch
                                {
                                }
                                // The accessor is released whether or not GetProperty succeeded.
                                if (propertyAccessor != null)
                                {
                                    Marshal.ReleaseComObject(propertyAccessor);
                                }
                            }
                        }
                        // The sender entry is released on both the Exchange-user path and the
                        // proptag path; release errors are ignored.
                        try
                        {
                            if (addressEntry != null)
                            {
                                Marshal.ReleaseComObject(addressEntry);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Builds a comma-joined list of recipient addresses from the selected mail item, and the
        /// loop counts from 1 because Outlook collections are indexed from 1. A recipient whose
        /// property read fails adds null, which string.Join writes as empty: three recipients with
        /// the second failing give "A,,C". No recipients give an empty string, and a selection that
        /// is not a MailItem gives null.
        /// </summary>
        String GetValueMailRecipients()
        {
            Microsoft.Office.Interop.Outlook.Recipients recipients = null;
            try
            {
                MailItem mailItem = (TaldetoGlobal.SelectedItem as MailItem);
                if (mailItem == null)
                {
                    return null;
                }
                recipients = mailItem.Recipients;
                List<String> returnValue = new List<String>();
                for (int i = 1; i <= recipients.Count; i++)
                {
                    var recipient = recipients[i];
                    var propertyAccessor = recipient.PropertyAccessor;
                    String smtpAddress = null;
                    try
                    {
                        smtpAddress = propertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x39FE001E") as String;
                    }
                    catch
                    {
                    }
                    // Each recipient and its accessor are released inside the loop, so wrappers do
                    // not build up over long recipient lists.
                    Marshal.ReleaseComObject(propertyAccessor);
                    Marshal.ReleaseComObject(recipient);
                    returnValue.Add(smtpAddress);
                }
                return string.Join(",", returnValue);
            }
            finally
            {
                // The collection is released even if the loop throws.
                if (recipients != null)
                {
                    Marshal.ReleaseComObject(recipients);
                }
            }
        }




        /// <summary>
        /// Releases only the collections a lookup created. Each release has its own try, so one
        /// failure does not skip the others.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (this.ItemProperties.IsInitialized)
                {
                    Marshal.ReleaseComObject(this.ItemProperties.Get());
                }
            }
            catch
            { 
            }
            try
            {
                if (this.UserProperties.IsInitialized)
                {
                    Marshal.ReleaseComObject(this.UserProperties.Get());
                }
            }
            catch
            {
            }
            try
            {
                if (this.PropertyAccessor.IsInitialized)
                {
                    Marshal.ReleaseComObject(this.PropertyAccessor.Get());
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs the same five type checks, in the same order, as Factory, so a true result means
        /// Factory will not throw for that object. For any other object it logs the MessageClass
        /// read by reflection, or "Err: " plus the message when that read throws, and returns
        /// false.
        /// </summary>
        public static bool IsItemSupported(Object currentItem)
        {
            if (currentItem is Microsoft.Office.Interop.Outlook.MailItem)
            {
                return true;
            }
            if (currentItem is Microsoft.Office.Interop.Outlook.MeetingItem)
            {
                return true;
            }
            if (currentItem is Microsoft.Office.Interop.Outlook.AppointmentItem)
            {
                return true;
            }
            if (currentItem is Microsoft.Office.Interop.Outlook.ContactItem)
            {
                return true;
            }
            if (currentItem is Microsoft.Office.Interop.Outlook.TaskItem)
            {
                return true;
            }
            String itemType;
            try
            {
                itemType = Reflector.GetValue(currentItem, "MessageClass") as String;
            }
            catch (Exception ex)
            {
                itemType = "Err: " + ex.Message;
            }
            TaldetoGlobal.Log("WindowInstanceData", "IsItemSupported", "Unsupported type encountered. Type={0}", itemType);

            return false;
        }

        /// <summary>
        /// Builds the wrapper that matches the item's COM type, and the new instance owns the item
        /// from then on. Unknown types throw NotImplementedException; calling IsItemSupported first
        /// avoids that.
        /// </summary>
        public static WindowInstanceData Factory(Object currentItem)
        {
            if (currentItem is Microsoft.Office.Interop.Outlook.MailItem)
            {
                return new WindowInstanceData((Microsoft.Office.Interop.Outlook.MailItem)currentItem);
            }
            if (currentItem is Microsoft.Office.Interop.Outlook.MeetingItem)
            {
                return new WindowInstanceData((Microsoft.Office.Interop.Outlook.MeetingItem)currentItem);
            }
            if (currentItem is Microsoft.Office.Interop.Outlook.AppointmentItem)
            {
                return new WindowInstanceData((Microsoft.Office.Interop.Outlook.AppointmentItem)currentItem);
            }
            if (currentItem is Microsoft.Office.Interop.Outlook.ContactItem)
            {
                return new WindowInstanceData((Microsoft.Office.Interop.Outlook.ContactItem)currentItem);
            }
            if (currentItem is Microsoft.Office.Interop.Outlook.TaskItem)
            {
                return new WindowInstanceData((Microsoft.Office.Interop.Outlook.TaskItem)currentItem);
            }
            String itemType;
            try
            {
                itemType = Reflector.GetValue(currentItem, "MessageClass") as String;
            }
            catch (Exception ex)
            {
                itemType = "Err: " + ex.Message;
            }
            // A null or non-string MessageClass appears as "null" in the message.
            throw new NotImplementedException(String.Format("Unknown item type. Type='{0}'", itemType ?? "null"));
        }
    }
}
