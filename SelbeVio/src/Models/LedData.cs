using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace SelbeVio.Models
{
    /// <summary>
    /// The LED values one sensor reported in a LED data transfer; -1 marks an LED whose value
    /// never arrived.
    /// </summary>
    public class SelbeVioLedDelta
    {
        public int SyncId { get; set; }
        public long Tick { get; set; }
        public int SensorId { get; set; }
        public int NumLeds { get; set; }
        public int NumLedVert { get; set; }
        public bool FullDataTransfer { get; set; }
        public List<int> LedDelta { get; set; } = new List<int>();
    }

    /// <summary>
    /// A camera (sensor) and the LEDs it sees. LedsReady holds once every LED of TotalLeds has
    /// reported.
    /// </summary>
    [Serializable]
    public class Camera
    {
        public Camera()
        {
        }

        public Camera(int id, int totalLeds)
        {
            Id = id;
            TotalLeds = totalLeds;
        }

        [XmlAttribute("Id")]
        public int Id { get; set; }

        [XmlIgnore, JsonIgnore]
        public int TotalLeds { get; set; }

        [XmlElement("Led")]
        public List<Led> Leds { get; set; } = new List<Led>();

        [XmlIgnore, JsonIgnore]
        public bool LedsReady => TotalLeds > 0 && Leds.Count >= TotalLeds;

        public Led GetLedById(int id)
        {
            return Leds.FirstOrDefault(l => l.Id == id);
        }
    }
}
