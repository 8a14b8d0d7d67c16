/*
 * Collects the e-mail addresses tied to an Outlook item and returns them as "email" pairs,
 * followed by optional "uid", "ical" and "size" pairs. GetEmailAddressesForItem tests the item as
 * a mail, appointment, meeting or contact item in that order. It copies out the sender, the
 * recipients collection, the property accessor, the size and the message class, then releases the
 * item's COM reference. Addresses are then added through AddEmailToList, which normalises them,
 * filters them with IsExcludedEmail and drops duplicates. ExcludedDomains is the only state these
 * steps share, and the whole lookup runs under a lock on the helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;
using Tortador.Library.Utility;

namespace Tortador.Taldeto.OutlookDesktop.Library
{
    class ItemRecipientHelper
    {
        /// <summary>
        /// Domains are given without the "@" and are matched against the end of each address; null
        /// leaves only the built-in checks in force.
        /// </summary>
        public List<string> ExcludedDomains { get; set; }
        /// <summary>
        /// Returns null when no address survives filtering, so the caller gets no uid, ical or size
        /// pairs in that case either.
        /// </summary>
        internal StringPairList GetEmailAddressesForItem(object itemToLookup)
        {
            lock (this)
            {
            var addresses = new List<string>();
            var addressType = "";
            var address = "";
            // Stays -1 for contacts and for unmatched items, which keeps the "size" pair out of
            // the result.
            var size = -1;
            var messageclass = "";
            Recipients recipients = null;
            PropertyAccessor pa = null;
            // Set to true only for mail and meeting items, whose sender address is added later;
            // appointments and contacts leave it false.
            bool hasTypeAndAddress = false;
            try
            {
                var possibleMailItem = itemToLookup as MailItem;
                if (possibleMailItem != null)
                {
                    addressType = possibleMailItem.SenderEmailType;
                    address = possibleMailItem.SenderEmailAddress;
                    recipients = possibleMailItem.Recipients;
                    pa = possibleMailItem.PropertyAccessor;
                    hasTypeAndAddress = true;
                    size = possibleMailItem.Size;
                    messageclass = possibleMailItem.MessageClass;
                    // The Recipients and PropertyAccessor objects taken above stay in use after
                    // the item is released, and are released near the end of the method.
                    Marshal.ReleaseComObject(possibleMailItem);
                    possibleMailItem = null;
                }
                else
                {
                    var possibleAppointmentItem = itemToLookup as AppointmentItem;
                    if (possibleAppointmentItem != null)
                    {
                        recipients = possibleAppointmentItem.Recipients;
                        pa = possibleAppointmentItem.PropertyAccessor;
                        hasTypeAndAddress = false;
                        size = possibleAppointmentItem.Size;
                        messageclass = possibleAppointmentItem.MessageClass;
                        try
                        {
                            var allRecips = possibleAppointmentItem.Recipients;
                            // Takes the address type and address of the first recipient whose
                            // integer property has bit 2 set. If the read throws, id keeps its
                            // value of 0; if it returns a non-int, id becomes null. Either way
                            // that recipient is skipped.
                            foreach (Recipient r in allRecips)
                            { 
                                int? id = 0;
                                try
                                {
                                    id = r.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x5FFD0003") as int?;
                                }
                                catch { } 
                                if (id != null && (id & 2) == 2)
                                {
                                    var addressEntry = r.AddressEntry;
                                    addressType = addressEntry.Type;
                                    address = r.Address;
                                    Marshal.ReleaseComObject(addressEntry);
                                    // Each recipient is released whether or not it matched, either
                                    // before the break or at the end of the loop body.
                                    Marshal.ReleaseComObject(r);
                                    break;
                                }
                                Marshal.ReleaseComObject(r);
                            }
                            Marshal.ReleaseComObject(allRecips);
                        }
                        catch { }
                        Marshal.ReleaseComObject(possibleAppointmentItem);
                        possibleAppointmentItem = null;
                    }
                    else
                    {
                        var possibleMeetingItem = itemToLookup as MeetingItem;
                        if (possibleMeetingItem != null)
                        {
                            addressType = possibleMeetingItem.SenderEmailType;
                            address = possibleMeetingItem.SenderEmailAddress;
                            recipients = possibleMeetingItem.Recipients;
                            pa = possibleMeetingItem.PropertyAccessor;
                            hasTypeAndAddress = true;
                            size = possibleMeetingItem.Size;
                            messageclass = possibleMeetingItem.MessageClass;
                            Marshal.ReleaseComObject(possibleMeetingItem);
                            possibleMeetingItem = null;
                        }
                        else
                        {
                            var possibleContactItem = itemToLookup as ContactItem;
                            if (possibleContactItem != null)
                            {
                                // Contacts supply up to three addresses directly and set no
                                // recipients or accessor, so only these addresses and the message
                                // class come from them.
                                AddEmailToList(addresses, possibleContactItem.Email1Address);
                                AddEmailToList(addresses, possibleContactItem.Email2Address);
                                AddEmailToList(addresses, possibleContactItem.Email3Address);
                                messageclass = possibleContactItem.MessageClass;
                                Marshal.ReleaseComObject(possibleContactItem);
                                possibleContactItem = null;
                            }
                        }
                    }

                }
            }
            catch (System.Exception)
            {
            }
            // Exchange-type ("EX") and excluded addresses are blanked so that AddEmailToList
            // ignores them; an EX sender never appears here, though the sender property read below
            // may still add an address.
            if (addressType == "EX" || IsExcludedEmail(address))
            {
                address = "";
            }
            if (hasTypeAndAddress)
            {
                AddEmailToList(addresses, address);
                if (pa != null)
                {
                    try
                    {
                        // A failed read or a non-string result only skips this extra sender
                        // address.
                        var resultSender = pa.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x0065001F"); //PR_SENDER_EMAIL_ADDRESS (PT_UNICODE)
                        if (resultSender != null && resultSender is string && !string.IsNullOrWhiteSpace((string)resultSender))
                        {
                            AddEmailToList(addresses, (string)resultSender);
                        }
                    }
                    catch { }
                }
            }

            if (recipients != null)
            {
                // Outlook collections are indexed from 1, so the loop runs from 1 through Count
                // inclusive.
                for (int i = 1; i <= recipients.Count; i++)
                {
                    Recipient recipient = recipients[i];
                    // Only SMTP recipients are added; an unresolved one has no address entry.
                    if (recipient.AddressEntry?.Type == "SMTP")
                        AddEmailToList(addresses, recipient.Address);
                    Marshal.ReleaseComObject(recipient);
                }
            }

            // Releases the two held COM objects here, because the cleanup further down is skipped
            // by this early return.
            if (addresses.Count == 0)
            {
                if (recipients != null)
                    Marshal.ReleaseComObject(recipients);
                if (pa != null)
                    Marshal.ReleaseComObject(pa);
                return null;
            }

            var emailAddresses = new StringPairList();
            // Each address becomes its own "email" entry, in insertion order: sender addresses
            // first, then recipients or contact addresses.
            foreach (string a in addresses)
            {
                emailAddresses.Add("email", a);
            }

            if (pa != null)
            {
                try
                {
                    var resultUid = pa.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x1035001F"); //PR_INTERNET_MESSAGE_ID (PT_UNICODE)
                    if (resultUid != null && resultUid is string && !string.IsNullOrWhiteSpace((string)resultUid))
                    {
                        emailAddresses.Add("uid", (string)resultUid);
                    }
                }
                catch { }
                try
                {
                    // The calendar property is read only when the message class contains "Meeting"
                    // or "Appointment"; its bytes are converted to text with BinaryToString and
                    // stored under "ical".
                    if (!string.IsNullOrWhiteSpace(messageclass))
                        if (messageclass.Contains("Meeting") ||
                                messageclass.Contains("Appointment"))
                        {
                            var resultIcal =
                                pa.GetProperty(
                                    "http://schemas.microsoft.com/mapi/id/{6ED8DA90-450B-101B-98DA-00AA003F1305}/00230102");
                            if (resultIcal != null && resultIcal is byte[])
                            {
                                var cal = pa.BinaryToString(resultIcal);
                                emailAddresses.Add("ical", cal);
                            }
                        }
                }
                catch { }
            }
            // Zero counts as a valid size; only the -1 default is left out.
            if (size > -1)
                emailAddresses.Add("size", size.ToString());
            if (recipients != null)
            {
                Marshal.ReleaseComObject(recipients);
                recipients = null;
            }
            if (pa != null)
            {
                Marshal.ReleaseComObject(pa);
                pa = null;
            }

                return emailAddresses;
            }
        }

        private bool IsExcludedEmail(string emailaddress)
        {
            // Blank input counts as excluded, and this is how addresses blanked earlier get
            // dropped.
            if (string.IsNullOrWhiteSpace(emailaddress)) return true;
            // Any slash or backslash in the value excludes it.
            if (emailaddress.Contains("/") || emailaddress.Contains("\\")) return true;
            if (ExcludedDomains == null) return false;
            return ExcludedDomains.Exists(
                domain => emailaddress.EndsWith("@" + domain, StringComparison.InvariantCultureIgnoreCase));
        }

        private void AddEmailToList(List<string> list, string email)
        {
            if (list == null || string.IsNullOrWhiteSpace(email))
                return;
            // Lowercasing before the Contains check makes duplicate detection case-insensitive.
            var lower = email.ToLowerInvariant();
            if (lower.StartsWith("'")) lower = lower.Trim('\'');
            if (IsExcludedEmail(lower)) return;
            if (list.Contains(lower))
                return;
            list.Add(lower);
        }
    }
}
