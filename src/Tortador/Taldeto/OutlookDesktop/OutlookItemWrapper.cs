/*
 * Dispatches Save and Send calls on an untyped Outlook item to the matching interop item type, so
 * callers holding a plain object need not cast it themselves.
 */
using Microsoft.Office.Interop.Outlook;

namespace Tortador.Taldeto.OutlookDesktop
{
    class OutlookItemWrapper
    {
        /// <summary>
        /// Each type test runs on its own; an object that matches none of the five types, including
        /// null, is left untouched without error.
        /// </summary>
        public static void Save(object objectItem)
        {
			if(objectItem is MeetingItem)
			{
				((MeetingItem)objectItem).Save();
			}
			if (objectItem is AppointmentItem)
			{
				((AppointmentItem)objectItem).Save();
			}
			if (objectItem is MailItem)
			{
				((MailItem)objectItem).Save();
			}
			if (objectItem is ContactItem)
			{
				((ContactItem)objectItem).Save();
			}
			if(objectItem is TaskItem)
			{
				((TaskItem)objectItem).Save();
			}

        }
        public static void Send(object objectItem)
        {
			if(objectItem is MeetingItem)
			{
				((MeetingItem)objectItem).Send();
			}
			if (objectItem is AppointmentItem)
			{
				((AppointmentItem)objectItem).Send();
			}
			if (objectItem is MailItem)
			{
				((MailItem)objectItem).Send();
			}
			// A contact item is saved here, not sent.
			if (objectItem is ContactItem)
			{
				((ContactItem)objectItem).Save();
			}
			if(objectItem is TaskItem)
			{
				((TaskItem)objectItem).Send();
			}
        }

		public OutlookItemWrapper() { }
    }
}
