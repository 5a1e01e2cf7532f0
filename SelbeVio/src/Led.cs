using Newtonsoft.Json;
using System;
using System.Xml.Serialization;

namespace SelbeVio
{
    [Serializable]
    public class Led
    {
        /// <summary>
        /// Min and Max start at the full Int32 range. Instances deserialized without Min or Max
        /// attributes keep these defaults.
        /// </summary>
        public Led()
        {
            this.Min = int.MinValue;
            this.Max = int.MaxValue;
        }

        /// <summary>
        /// Chains to the default constructor so Min and Max still get their full-range defaults.
        /// </summary>
        public Led(int id, int value, bool visibility)
            : this()
        {
            this.Id = id;
            this.Value = value;
            this.Visibility = visibility;
        }

        /// <summary>
        /// The LED id. This is the offset into the hid array.
        /// </summary>
        [XmlAttribute("Id")]
        public int Id { get; set; }

        /// <summary>
        /// Visibility, whether to turn on or off led.
        /// </summary>
        [XmlAttribute("Visible")]
        [JsonProperty("Visible")]
        public bool Visibility { get; set; }

        /// <summary>
        /// The value of pwm.
        /// </summary>
        [XmlAttribute("Value")]
        public Int32 Value { get; set; }

        /// <summary>
        /// The minimum threshold value.
        /// </summary>
        [XmlAttribute("Min")]
        public Int32 Min { get; set; }

        /// <summary>
        /// The maximum threshold value.
        /// </summary>
        [XmlAttribute("Max")]
        public Int32 Max { get; set; }
    }
}
