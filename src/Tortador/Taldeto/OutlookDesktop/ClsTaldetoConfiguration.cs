/*
 * Reads named configuration values stored as properties on an Outlook mail item. GetConfiguration
 * chooses a list of property names from the subject through ClsPropertyNames, finds the first mail
 * item in the folder whose subject matches case-insensitively, and reads each name as a
 * string-valued named MAPI property under a fixed property-set GUID. Properties that are missing,
 * unreadable or empty are skipped, so the dictionary holds only found values. Errors during the
 * lookup are logged and leave an empty or partial dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;

namespace Tortador.Taldeto.OutlookDesktop
{
	class ClsTaldetoConfiguration	
	{
		internal ClsTaldetoConfiguration()
		{ }

		/// <summary>
		/// Extracts the configuration information from a mail item.
		/// </summary>
		/// <param name="configurationSubject">Subject of the configuration item, for example "Folder...".</param>
		/// <param name="configurationFolder">Folder containing configuration items</param>
		internal static Dictionary<string, string> GetConfiguration(string configurationSubject, MAPIFolder configurationFolder)
		{
			Dictionary<string, string> results = new Dictionary<string, string>();

            // An empty subject returns an empty dictionary before any folder access.
            if (String.IsNullOrEmpty(configurationSubject))
            {
                TaldetoGlobal.LogMessage("ClsTaldetoConfiguration.GetConfiguration() subject empty");
                return results;
            }

			// Unknown subjects map to an empty list, which also returns an empty dictionary
			// without searching the folder.
			List<string> sourceConfigurationPropertyNames = ClsPropertyNames.GetPropertyNames(configurationSubject);
			if (sourceConfigurationPropertyNames == null || sourceConfigurationPropertyNames.Count <= 0) { return results; }

			try
			{
				// Null both when no item matches and when the folder search throws; the log below
				// cannot tell those two cases apart.
				MailItem configurationItem = GetMailItemBySubject(configurationFolder, configurationSubject);
				if (configurationItem == null)
				{
					TaldetoGlobal.LogMessage(
						"ClsTaldetoConfiguration.GetConfiguration() Unable to find configuration item.  Folder='{0}' Item='{1}'",
						configurationFolder.FullFolderPath,
						configurationSubject
					);
					return results;
				}

				foreach (string propertyName in sourceConfigurationPropertyNames)
				{
					// The format puts its second argument, the GUID, before the property name. The
					// name "Enabled" yields ".../string/<GUID>/Enabled/...".
					string fullName = string.Format("http://schemas.microsoft.com/mapi/string/{1}/{0}/0x0000001F", propertyName, "{00020329-0000-0000-C000-000000000046}");
					string localValue = string.Empty;
					try
					{
						// The "as string" cast turns a value of another type into null, which is
						// then skipped below.
						localValue = configurationItem.PropertyAccessor.GetProperty(fullName) as string;
					}
					catch (System.Exception)
					{
						TaldetoGlobal.LogMessage("ClsTaldetoConfiguration.GetConfiguration() Subject='{0}' Property Name='{1}' Property Value='undefined'", 
							configurationSubject, 
							propertyName
						);
					}
					// Skipped names are absent from the dictionary rather than stored as empty
					// strings.
					if (string.IsNullOrEmpty(localValue)) { continue; }

					// Add throws on a duplicate key, but each name list returned by
					// ClsPropertyNames has distinct entries.
					results.Add(propertyName, localValue);
					TaldetoGlobal.LogMessage("ClsTaldetoConfiguration.GetConfiguration() {0} = {1}", propertyName, localValue);
				}
			}
			catch (System.Exception ex)
			{
				// Failures outside the per-property catch end the loop; values read so far are
				// still returned.
				TaldetoGlobal.logger.Error(ex);
			}

			return results;
		}

        /// <summary>
        /// Walks the folder's items in order and returns the first MailItem whose subject equals
        /// the argument, ignoring case; items of other types are skipped. A null folder, an empty
        /// folder, no match or any exception all give null. An item with a null Subject throws
        /// inside the loop, and the catch turns that into a null result.
        /// </summary>
        private static MailItem GetMailItemBySubject(MAPIFolder configurationFolder, string subject)
        {
            MailItem result = null;

            try
            {
                if (configurationFolder != null && configurationFolder.Items.Count > 0)
                {
                    foreach (object itemObject in configurationFolder.Items)
                    {
                        result = itemObject as MailItem;
                        if (result != null && result.Subject.Equals(subject, StringComparison.OrdinalIgnoreCase))
                        {
                            TaldetoGlobal.LogMessage(string.Format("ClsTaldetoConfiguration.GetMailItemBySubject() Mail with Subject {0} found", subject));
                            return result;
                        }
                    }
                    TaldetoGlobal.LogMessage(string.Format("ClsTaldetoConfiguration.GetMailItemBySubject() Mail with Subject {0} not found", subject));
                }
            }
            catch (System.Exception ex)
            {
                TaldetoGlobal.LogMessage(string.Format("ERROR: GetMailItemBySubject Failed. Msg={0}",ex.Message));
                TaldetoGlobal.LogMessage(ex.StackTrace);
            }
            return null;

        }

		#region Nested Type: ClsPropertyNames

		internal static class ClsPropertyNames
		{
			internal static List<string> GetPropertyNames(string subject)
			{
				// ToUpper makes the exact-name subjects case-insensitive: "Task" and "TASK" both
				// give the base list.
				switch (subject.ToUpper())
				{
					case "ROOT":
						return GetRootPropertyNames();
					case "CONTACT":
						return GetContactPropertyNames();
					case "APPOINTMENT":
						return GetAppointmentPropertyNames();
					case "TASK":
						return GetTaskPropertyNames();												
				}

				// Checked only after the switch, so any subject starting with "folder" in any
				// case, such as "Folder Inbox", gets the email list. Any other subject gets an
				// empty list.
				if (subject.StartsWith("folder", StringComparison.InvariantCultureIgnoreCase)) { return GetEmailPropertyNames(); }
				return new List<string>();
			}

			private static List<string> GetRootPropertyNames()
			{
				// Each call builds a new list, so callers never share an instance.
				return new List<string>()
				{
					"Name",
					"PolicyGuid",
					"TaldetoVersion",
					"Modules",
					"SyncCategory",
					"Insight.DefaultUrl"
				};
			}

			private static List<string> GetEmailPropertyNames()
			{
				return new List<string>()
				{
					"Name",
					"PolicyGuid",
					"Module",
					"Enabled",
					"CreateNew_Enabled",
					"CreateNew_FolderPath",
					"RequireCategory",
                    "AssignTo_Enabled",
                    "MoveToSourceOnComplete"
				};
			}

			/// <summary>
			/// Returned for the appointment, task and contact subjects. Unlike the email list, it
			/// includes SyncCategory and has no CreateNew, AssignTo or MoveToSourceOnComplete
			/// names.
			/// </summary>
			private static List<string> GetBasePropertyNames()
			{
				return new List<string>()
				{
					"Name",
					"PolicyGuid",
					"Module",
					"Enabled",
					"SyncCategory",
					"RequireCategory"        	
				};
			}

			private static List<string> GetAppointmentPropertyNames()
			{
				return GetBasePropertyNames();
			}

			private static List<string> GetTaskPropertyNames()
			{
				return GetBasePropertyNames();
			}

			private static List<string> GetOpportunityPropertyNames()
			{
				return GetBasePropertyNames();
			}

			private static List<string> GetContactPropertyNames()
			{
				return GetBasePropertyNames();
			}

			private static List<string> GetOrganizationPropertyNames()
			{
				return GetBasePropertyNames();
			}
		}

		#endregion
	}
}
