using Microsoft.Office.Interop.Outlook;

namespace Tortador.Taldeto.OutlookDesktop
{
    /// <summary>
    /// Dispatches on the runtime interop type because Save and Send are not on a shared interface
    /// here; an object of any other type, or null, matches no branch and is ignored.
    /// </summary>
    class OutlookItemWrapper
    {
        public static void Save(object objectItem)
        {
			// The checks are separate ifs, not else-ifs, so an object matching several interfaces
			// is acted on once per match.
			if(objectItem is MeetingItem)
			{
				MeetingItem meetingItem = (MeetingItem)objectItem;
				meetingItem.Save();
			}
			if (objectItem is AppointmentItem)
			{
				AppointmentItem appointmentItem = (AppointmentItem)objectItem;
				appointmentItem.Save();
			}
			if (objectItem is MailItem)
			{
				MailItem mailItem = (MailItem)objectItem;
				mailItem.Save();
			}
			if (objectItem is ContactItem)
			{
				ContactItem contactItem = (ContactItem)objectItem;
				contactItem.Save();
			}
			if(objectItem is TaskItem)
			{
				TaskItem taskItem = (TaskItem)objectItem;
				taskItem.Save();
			}

        }
        public static void Send(object objectItem)
        {
			if(objectItem is MeetingItem)
			{
				MeetingItem meetingItem = (MeetingItem)objectItem;
				meetingItem.Send();
			}
			if (objectItem is AppointmentItem)
			{
				AppointmentItem appointmentItem = (AppointmentItem)objectItem;
				appointmentItem.Send();
			}
			if (objectItem is MailItem)
			{
				MailItem mailItem = (MailItem)objectItem;
				mailItem.Send();
			}
			// A ContactItem has no Send, so sending a contact only saves it.
			if (objectItem is ContactItem)
			{
				ContactItem contactItem = (ContactItem)objectItem;
				contactItem.Save();
			}
			if(objectItem is TaskItem)
			{
				TaskItem taskItem = (TaskItem)objectItem;
				taskItem.Send();
			}
        }

		public OutlookItemWrapper() { }
    }
}
