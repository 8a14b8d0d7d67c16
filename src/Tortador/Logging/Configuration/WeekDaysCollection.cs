/*
 * Reads a configuration collection whose elements each carry a required "day" attribute read as a
 * DayOfWeek; the collection creates WeekDayConfigElement entries and keys each one by that day.
 */
using System;
using System.Configuration;


namespace Tortador.Logging.Configuration
{
    public class WeekDaysCollection : ConfigurationElementCollection
    {

        protected override ConfigurationElement CreateNewElement()
        {
            return new WeekDayConfigElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // Any other element type yields a null key.
            if (element is WeekDayConfigElement)
                return ((WeekDayConfigElement)element).Day;
            else
                return null;
        }


    }


    public class WeekDayConfigElement : ConfigurationElement
    {
        [ConfigurationProperty("day", IsRequired = true)]

        public DayOfWeek Day
        {
            get { return (DayOfWeek)this["day"]; }
            set { this["day"] = value; }
        }
    }
}
