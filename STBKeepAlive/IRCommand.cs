/*
 * XML-serializable IR command: Name, IR, RepeatCount and Delay map to attributes of the same
 * names, defaulting to empty strings, a repeat count of 1 and a delay of 0.
 */
using System.Xml.Serialization;

namespace STBKeepAlive
{
    public class IRCommand
    {
        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to create instances during
        /// deserialization.
        /// </summary>
        public IRCommand()
        {
        }

        private int delay;

        private string name = string.Empty;
        private string ir = string.Empty;
        private int repeatCount = 1;

        [XmlAttribute(DataType = "string", AttributeName = "Name")]
        public string Name {
            get {
                return this.name;
            }
            set {
                this.name = value;
            }
        }

        [XmlAttribute(DataType = "string", AttributeName = "IR")]
        public string IR {
            get {
                return this.ir;
            }
            set {
                this.ir = value;
            }
        }

        [XmlAttribute(DataType = "int", AttributeName = "RepeatCount")]
        public int RepeatCount
        {
            get
            {
                return this.repeatCount;
            }
            set
            {
                this.repeatCount = value;
            }
        }

        [XmlAttribute(DataType = "int", AttributeName = "Delay")]
        public int Delay {
            get {
                // Clamps on read and writes the clamp back: any stored value up to 100, including
                // unset 0 or negatives, becomes 100, so Delay="50" reads as 100 while Delay="250"
                // stays 250.
                if (this.delay <= 100) {
                    this.delay = 100;
                }
                return this.delay;
            }
            set {
                this.delay = value;
            }
        }
    }
}
