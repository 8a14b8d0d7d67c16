/*
 * Maps a configuration section to typed settings: the hour of the run, an on/off switch and a
 * collection of weekdays. Each value is read through the base class's indexer under the attribute
 * name declared on its property, and the declared default applies when the attribute is absent.
 * GetWeekDays copies the runOn entries into an array in configuration order, so an empty runOn
 * gives an empty array.
 */
using System;
using System.Collections.Generic;
using System.Configuration;


namespace Tortador.Logging.Configuration
{
    /// <summary>
    /// Section "tortador.logging.filesManager", for example
    /// &lt;tortador.logging.filesManager runAt="1" isEnabled="true"&gt;&lt;runOn&gt;&lt;add day="Monday" /&gt;&lt;/runOn&gt;&lt;/tortador.logging.filesManager&gt;
    /// </summary>
    public class LogFilesManagerConfigSection : ConfigurationSection
    {
        /// <summary>
        /// Hour of day of the run.
        /// </summary>
        [ConfigurationProperty("runAt", DefaultValue = 1)]
        public int RunAt
        {
            get { return (int)this["runAt"]; }
            set { this["runAt"] = value; }
        }

        [ConfigurationProperty("isEnabled", DefaultValue = true)]
        public bool IsEnabled
        {
            get { return (bool)this["isEnabled"]; }
            set { this["isEnabled"] = value; }
        }

        [ConfigurationProperty("runOn")]
        public WeekDaysCollection RunOn
        {
            get { return (WeekDaysCollection)this["runOn"]; }
        }

        public DayOfWeek[] GetWeekDays()
        {
            var weekDays = new List<DayOfWeek>();
            foreach (WeekDayConfigElement element in RunOn)
                weekDays.Add(element.Day);
            return weekDays.ToArray();
        }
    }
}
