/*
 * XML-bound trigger settings: EventTriggerType maps the Type attribute text to a schedule kind,
 * and IRTrigger exposes Name, Enabled, Type, Second, Minute, Hour, Day, Time and CronExpression as
 * attributes. Attributes the XML omits keep the field defaults: empty strings, Enabled true, type
 * None and numbers 0. No value is range-checked or parsed here; the numbers and strings are stored
 * exactly as read.
 */
using System;
using System.Xml.Serialization;

namespace STBKeepAlive
{
    /// <summary>
    /// XML uses the XmlEnum names, not these numeric values, so reordering the numbers does not
    /// change what the Type attribute accepts.
    /// </summary>
    public enum EventTriggerType
    {
        [XmlEnum("Secondly")]
        Secondly = 0,
        [XmlEnum("Minutely")]
        Minutely = 1,
        [XmlEnum("Hourly")]
        Hourly = 2,
        [XmlEnum("Daily")]
        Daily = 3,
        [XmlEnum("Weekly")]
        Weekly = 4,
        [XmlEnum("Monthly")]
        Monthly = 5,
        [XmlEnum("Cron")]
        Cron = 6,
        /// <summary>
        /// An empty Type attribute deserializes to None and None serializes back as an empty
        /// string; unmatched text such as "Yearly" makes XmlSerializer throw during
        /// deserialization.
        /// </summary>
        [XmlEnum("")]
        None = 7
    }
    public class IRTrigger
    {
        /// <summary>
        /// Required by XmlSerializer, which builds the object with this constructor and then sets
        /// each property found in the XML.
        /// </summary>
        public IRTrigger()
        {
        }

        private string name = string.Empty;
        private string time = string.Empty;
        private string cronExpression = string.Empty;
        private string schedule = string.Empty;
        private bool enabled = true;
        private EventTriggerType triggerType = EventTriggerType.None;

        [XmlAttribute(DataType = "string", AttributeName = "Name")]
        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        /// <summary>
        /// Without a DataType this maps to xs:boolean, so the attribute takes forms such as "true",
        /// "false", "1" or "0".
        /// </summary>
        [XmlAttribute(AttributeName = "Enabled")]
        public bool Enabled {
            get {
                return this.enabled;
            }
            set {
                this.enabled = value;
            }
        }

        [XmlAttribute(AttributeName = "Type")]
        public EventTriggerType TriggerType {
            get {
                return this.triggerType;
            }
            set {
                this.triggerType = value;
            }
        }

        private int second;

        /// <summary>
        /// Stored as given: Second="75" is kept as 75, since no setter here limits the range, and
        /// the same holds for Minute, Hour and Day.
        /// </summary>
        [XmlAttribute(DataType = "int", AttributeName = "Second")]
        public int Second
        {
            get
            {
                return this.second;
            }
            set
            {
                this.second = value;
            }
        }


        private int minute;

        [XmlAttribute(DataType = "int", AttributeName = "Minute")]
        public int Minute
        {
            get
            {
                return this.minute;
            }
            set
            {
                this.minute = value;
            }
        }

        private int hour;

        [XmlAttribute(DataType = "int", AttributeName = "Hour")]
        public int Hour
        {
            get
            {
                return this.hour;
            }
            set
            {
                this.hour = value;
            }
        }
        private int day;

        [XmlAttribute(DataType = "int", AttributeName = "Day")]
        public int Day
        {
            get
            {
                return this.day;
            }
            set
            {
                this.day = value;
            }
        }
        
        /// <summary>
        /// Kept as raw text; nothing in this class parses or validates the time format.
        /// </summary>
        [XmlAttribute(DataType = "string", AttributeName = "Time")]
        public string Time
        {
            get
            {
                return this.time;
            }
            set
            {
                this.time = value;
            }
        }

        /// <summary>
        /// Stored unchecked; an invalid expression passes through this class without error.
        /// </summary>
        [XmlAttribute(DataType = "string", AttributeName = "CronExpression")]
        public string CronExpression
        {
            get
            {
                return this.cronExpression;
            }
            set
            {
                this.cronExpression = value;
            }
        }
    }
}
