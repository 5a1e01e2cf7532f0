using System.Collections.Generic;
using System.Linq;

namespace SelbeVio.Models
{
    /// <summary>
    /// One frame of angle data: the sensors that reported in it, each with its blobs.
    /// </summary>
    public class SelbeVioAngle
    {
        public SelbeVioAngle()
            : this(0)
        {
        }

        /// <param name="capacity">Room reserved for sensors; the list starts empty.</param>
        public SelbeVioAngle(int capacity)
        {
            Sensors = new List<SelbeVioAngleSensor>(capacity);
        }

        public int SyncId { get; set; }
        public long Tick { get; set; }
        public ushort ScreenWidth { get; set; }
        public ushort ScreenHeight { get; set; }
        public ushort PacketsLeft { get; set; }
        public List<SelbeVioAngleSensor> Sensors { get; set; }

        /// <summary>
        /// The sensor with this id, added when the frame has none yet.
        /// </summary>
        public SelbeVioAngleSensor GetOrCreateSensor(int sensorId)
        {
            var sensor = Sensors.FirstOrDefault(s => s.SensorId == sensorId);
            if (sensor == null)
            {
                sensor = new SelbeVioAngleSensor() { SensorId = sensorId };
                Sensors.Add(sensor);
            }
            return sensor;
        }
    }

    /// <summary>
    /// The blobs one sensor saw in a frame. Two sensors are equal when their ids are.
    /// </summary>
    public class SelbeVioAngleSensor
    {
        public SelbeVioAngleSensor()
        {
            Blobs = new List<SelbeVioAngleBlob>(10);
        }

        public int SensorId { get; set; }
        public int ActualXPos { get; set; }
        public int ActualYPos { get; set; }
        public int ScreenXPos { get; set; }
        public int ScreenYPos { get; set; }
        public int PacketNumber { get; set; }
        public ushort CalcTime { get; set; }
        public List<SelbeVioAngleBlob> Blobs { get; set; }

        /// <summary>
        /// The blob with this id, or null when the sensor has none.
        /// </summary>
        public SelbeVioAngleBlob GetBlob(int blobId)
        {
            return Blobs.FirstOrDefault(b => b.BlobId == blobId);
        }

        public SelbeVioAngleBlob GetOrCreateBlob(int blobId)
        {
            var blob = GetBlob(blobId);
            if (blob == null)
            {
                blob = new SelbeVioAngleBlob() { BlobId = blobId };
                Blobs.Add(blob);
            }
            return blob;
        }

        public override bool Equals(object obj)
        {
            return obj is SelbeVioAngleSensor other && other.SensorId == SensorId;
        }

        public override int GetHashCode()
        {
            return SensorId.GetHashCode();
        }
    }

    /// <summary>
    /// A shadow one sensor sees: its entry and exit angles (raw as sent, and with the validity
    /// bit removed), width and transparency.
    /// </summary>
    public class SelbeVioAngleBlob
    {
        public int BlobId { get; set; }
        public short Transparency { get; set; }
        public short BlobWidth { get; set; }
        public short RawEntryAngle { get; set; }
        public short RawExitAngle { get; set; }
        public short EntryAngle { get; set; }
        public short ExitAngle { get; set; }
        public bool EntryValid { get; set; }
        public bool ExitValid { get; set; }
        public ulong RollingBlobCounts { get; set; }
    }
}
