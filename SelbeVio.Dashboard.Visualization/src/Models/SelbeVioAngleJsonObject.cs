/*
 * Converts frame data between SelbeVioAngle and a three-level tree of plain property classes
 * (angle, its sensors, each sensor's blobs) that a JSON serializer can read and write. The
 * constructor and ConvertSelbeVioAngleToAngleJsonObject go one way, building fresh lists.
 * ConvertAngleJsonObjectToSelbeVioAngle goes back, reusing whatever the SelbeVioAngle constructor
 * already put in its lists. Every copy is field by field and by position, so sensor and blob order
 * stays the same in both directions. There is no shared state, and the calls need no order.
 */
using SelbeVio.Models;
using System.Collections.Generic;

namespace SelbeVio.Dashboard.Visualization.Models
{
    /// <summary>
    /// Serializable mirror of SelbeVioAngle. Every member is a public get/set property, and the
    /// parameterless constructor leaves Sensors non-null, so a deserializer can create the object
    /// and then fill it.
    /// </summary>
    public class SelbeVioAngleJsonObject
    {
        /// <summary>
        /// The capacity of 48 only reserves room: Sensors starts with Count 0, and a deserializer
        /// that assigns the Sensors property replaces this list outright.
        /// </summary>
        public SelbeVioAngleJsonObject()
        {
            Sensors = new List<SelbeVioAngleSensorJsonObject>(48);
        }
        /// <summary>
        /// Does the same copy as ConvertSelbeVioAngleToAngleJsonObject. A field added to one
        /// must be added to the other, or the two paths produce different JSON. Throws
        /// NullReferenceException if angleData, its Sensors or any sensor's Blobs is null.
        /// </summary>
        public SelbeVioAngleJsonObject(SelbeVioAngle angleData)
        {
            SyncId = angleData.SyncId;
            Tick = angleData.Tick;
            ScreenWidth = angleData.ScreenWidth;
            ScreenHeight = angleData.ScreenHeight;
            PacketsLeft = angleData.PacketsLeft;

            // This list starts empty, so the Add at the top of each pass makes the new element sit
            // at sensorIndex.
            Sensors = new List<SelbeVioAngleSensorJsonObject>();
            for (int sensorIndex = 0; sensorIndex < angleData.Sensors.Count; sensorIndex++)
            {
                // Add comes before the indexed writes, so Sensors[sensorIndex] is always the entry
                // just added; for example, on the third pass Count becomes 3 and index 2 is the
                // new sensor.
                Sensors.Add(new SelbeVioAngleSensorJsonObject());
                Sensors[sensorIndex].SensorId = angleData.Sensors[sensorIndex].SensorId;
                Sensors[sensorIndex].ActualXPos = angleData.Sensors[sensorIndex].ActualXPos;
                Sensors[sensorIndex].ActualYPos = angleData.Sensors[sensorIndex].ActualYPos;
                Sensors[sensorIndex].ScreenXPos = angleData.Sensors[sensorIndex].ScreenXPos;
                Sensors[sensorIndex].ScreenYPos = angleData.Sensors[sensorIndex].ScreenYPos;
                Sensors[sensorIndex].PacketNumber = angleData.Sensors[sensorIndex].PacketNumber;
                Sensors[sensorIndex].CalcTime = angleData.Sensors[sensorIndex].CalcTime;
                // A new SelbeVioAngleSensorJsonObject starts with an empty Blobs list, so each Add
                // lines up with blobIndex in the same way as the sensor loop.
                for (int blobIndex = 0; blobIndex < angleData.Sensors[sensorIndex].Blobs.Count; blobIndex++)
                {
                    Sensors[sensorIndex].Blobs.Add(new SelbeVioAngleBlobJsonObject());
                    Sensors[sensorIndex].Blobs[blobIndex].BlobId = angleData.Sensors[sensorIndex].Blobs[blobIndex].BlobId;
                    Sensors[sensorIndex].Blobs[blobIndex].Transparency = angleData.Sensors[sensorIndex].Blobs[blobIndex].Transparency;
                    Sensors[sensorIndex].Blobs[blobIndex].BlobWidth = angleData.Sensors[sensorIndex].Blobs[blobIndex].BlobWidth;
                    Sensors[sensorIndex].Blobs[blobIndex].EntryAngle = angleData.Sensors[sensorIndex].Blobs[blobIndex].EntryAngle;
                    Sensors[sensorIndex].Blobs[blobIndex].ExitAngle = angleData.Sensors[sensorIndex].Blobs[blobIndex].ExitAngle;
                    Sensors[sensorIndex].Blobs[blobIndex].EntryValid = angleData.Sensors[sensorIndex].Blobs[blobIndex].EntryValid;
                    Sensors[sensorIndex].Blobs[blobIndex].ExitValid = angleData.Sensors[sensorIndex].Blobs[blobIndex].ExitValid;
                }
            }
        }
        
        /// <summary>
        /// Throws NullReferenceException if angleData, its Sensors or any sensor's Blobs is null.
        /// It passes 48 to the SelbeVioAngle constructor, the same figure the parameterless
        /// constructor uses as list capacity, and then copies by index into that object's lists.
        /// </summary>
        public static SelbeVioAngle ConvertAngleJsonObjectToSelbeVioAngle (SelbeVioAngleJsonObject angleData)
        {
            SelbeVioAngle returnObject = new SelbeVioAngle(48);
            returnObject.SyncId = angleData.SyncId;
            returnObject.Tick = angleData.Tick;
            returnObject.ScreenWidth = angleData.ScreenWidth;
            returnObject.ScreenHeight = angleData.ScreenHeight;
            returnObject.PacketsLeft = angleData.PacketsLeft;
            for (int sensorIndex = 0; sensorIndex < angleData.Sensors.Count; sensorIndex++){
                // Adds a sensor only when the list is too short. This works whether the
                // SelbeVioAngle constructor pre-fills Sensors or only reserves room. Any
                // pre-filled entries past the JSON sensor count are left as constructed.
                if (returnObject.Sensors.Count < sensorIndex +1){
                    returnObject.Sensors.Add(new SelbeVioAngleSensor());
                }
                returnObject.Sensors[sensorIndex].SensorId = angleData.Sensors[sensorIndex].SensorId;
                returnObject.Sensors[sensorIndex].ActualXPos = angleData.Sensors[sensorIndex].ActualXPos;
                returnObject.Sensors[sensorIndex].ActualYPos = angleData.Sensors[sensorIndex].ActualYPos;
                returnObject.Sensors[sensorIndex].ScreenXPos = angleData.Sensors[sensorIndex].ScreenXPos;
                returnObject.Sensors[sensorIndex].ScreenYPos = angleData.Sensors[sensorIndex].ScreenYPos;
                returnObject.Sensors[sensorIndex].PacketNumber = angleData.Sensors[sensorIndex].PacketNumber;
                returnObject.Sensors[sensorIndex].CalcTime = angleData.Sensors[sensorIndex].CalcTime;
                for (int blobIndex = 0; blobIndex < angleData.Sensors[sensorIndex].Blobs.Count; blobIndex++){
                    // Blobs follow the same grow-only-when-short rule. If a sensor already holds
                    // blobs, they are overwritten by position. With 3 existing blobs and 2 in the
                    // JSON, indices 0 and 1 are overwritten and index 2 keeps its old values.
                    if (returnObject.Sensors[sensorIndex].Blobs.Count < blobIndex+1)
                    {
                        returnObject.Sensors[sensorIndex].Blobs.Add(new SelbeVioAngleBlob());
                    }
                    returnObject.Sensors[sensorIndex].Blobs[blobIndex].BlobId = angleData.Sensors[sensorIndex].Blobs[blobIndex].BlobId;
                    returnObject.Sensors[sensorIndex].Blobs[blobIndex].Transparency = angleData.Sensors[sensorIndex].Blobs[blobIndex].Transparency;
                    returnObject.Sensors[sensorIndex].Blobs[blobIndex].BlobWidth = angleData.Sensors[sensorIndex].Blobs[blobIndex].BlobWidth;
                    returnObject.Sensors[sensorIndex].Blobs[blobIndex].EntryAngle = angleData.Sensors[sensorIndex].Blobs[blobIndex].EntryAngle;
                    returnObject.Sensors[sensorIndex].Blobs[blobIndex].ExitAngle = angleData.Sensors[sensorIndex].Blobs[blobIndex].ExitAngle;
                    returnObject.Sensors[sensorIndex].Blobs[blobIndex].EntryValid = angleData.Sensors[sensorIndex].Blobs[blobIndex].EntryValid;
                    returnObject.Sensors[sensorIndex].Blobs[blobIndex].ExitValid = angleData.Sensors[sensorIndex].Blobs[blobIndex].ExitValid;
                }
            }
            return returnObject;
        }

        /// <summary>
        /// Builds the same tree as the SelbeVioAngle constructor overload, but as a static call; it
        /// throws NullReferenceException on the same null inputs.
        /// </summary>
        public static SelbeVioAngleJsonObject ConvertSelbeVioAngleToAngleJsonObject(SelbeVioAngle angleData)
        {
            SelbeVioAngleJsonObject returnObject = new SelbeVioAngleJsonObject();

            returnObject.SyncId = angleData.SyncId;
            returnObject.Tick = angleData.Tick;
            returnObject.ScreenWidth = angleData.ScreenWidth;
            returnObject.ScreenHeight = angleData.ScreenHeight;
            returnObject.PacketsLeft = angleData.PacketsLeft;

            // Replaces the capacity-48 list made by the parameterless constructor with a
            // default-capacity one. Both are empty, so positions still line up as sensors are
            // added.
            returnObject.Sensors = new List<SelbeVioAngleSensorJsonObject>();
            
            for (int sensorIndex = 0; sensorIndex < angleData.Sensors.Count; sensorIndex++)
            {
                returnObject.Sensors.Add(new SelbeVioAngleSensorJsonObject());
                returnObject.Sensors[sensorIndex].SensorId = angleData.Sensors[sensorIndex].SensorId;
                returnObject.Sensors[sensorIndex].ActualXPos = angleData.Sensors[sensorIndex].ActualXPos;
                returnObject.Sensors[sensorIndex].ActualYPos = angleData.Sensors[sensorIndex].ActualYPos;
                returnObject.Sensors[sensorIndex].ScreenXPos = angleData.Sensors[sensorIndex].ScreenXPos;
                returnObject.Sensors[sensorIndex].ScreenYPos = angleData.Sensors[sensorIndex].ScreenYPos;
                returnObject.Sensors[sensorIndex].PacketNumber = angleData.Sensors[sensorIndex].PacketNumber;
                returnObject.Sensors[sensorIndex].CalcTime = angleData.Sensors[sensorIndex].CalcTime;
                // Each new sensor JSON object brings its own empty Blobs list, so the blobs of one
                // sensor never end up in another sensor's list.
                for (int blobIndex = 0; blobIndex < angleData.Sensors[sensorIndex].Blobs.Count; blobIndex++)
                {
                    returnObject.Sensors[sensorIndex].Blobs.Add(new SelbeVioAngleBlobJsonObject());
                    returnObject.Sensors[sensorIndex].Blobs[blobIndex].BlobId = angleData.Sensors[sensorIndex].Blobs[blobIndex].BlobId;
                    returnObject.Sensors[sensorIndex].Blobs[blobIndex].Transparency = angleData.Sensors[sensorIndex].Blobs[blobIndex].Transparency;
                    returnObject.Sensors[sensorIndex].Blobs[blobIndex].BlobWidth = angleData.Sensors[sensorIndex].Blobs[blobIndex].BlobWidth;
                    returnObject.Sensors[sensorIndex].Blobs[blobIndex].EntryAngle = angleData.Sensors[sensorIndex].Blobs[blobIndex].EntryAngle;
                    returnObject.Sensors[sensorIndex].Blobs[blobIndex].ExitAngle = angleData.Sensors[sensorIndex].Blobs[blobIndex].ExitAngle;
                    returnObject.Sensors[sensorIndex].Blobs[blobIndex].EntryValid = angleData.Sensors[sensorIndex].Blobs[blobIndex].EntryValid;
                    returnObject.Sensors[sensorIndex].Blobs[blobIndex].ExitValid = angleData.Sensors[sensorIndex].Blobs[blobIndex].ExitValid;
                }
            }
            return returnObject;
        }
            /// <summary>
            /// These header values are copied as they are in both directions. The ushort ones hold
            /// 0 to 65535, and any change of type here has to match SelbeVioAngle.
            /// </summary>
            public int SyncId { get; set; }
        public long Tick { get; set; }
        public ushort ScreenWidth { get; set; }
        public ushort ScreenHeight { get; set; }
        /// <summary>
        /// Because the setter is public, a deserialized payload can leave this null, and then both
        /// converters throw before copying any sensor.
        /// </summary>
        public List<SelbeVioAngleSensorJsonObject> Sensors { get; set; }
        public ushort PacketsLeft { get; set; }

    }
    /// <summary>
    /// One sensor entry. Its constructor makes Blobs non-null and empty with room for 10, so the
    /// converters can Add blobs directly; more than 10 makes the list grow.
    /// </summary>
    public class SelbeVioAngleSensorJsonObject
    {
        public SelbeVioAngleSensorJsonObject()
        {
            Blobs = new List<SelbeVioAngleBlobJsonObject>(10);
}
        public int SensorId { get; set; }
        public int ActualXPos { get; set; }
        public int ActualYPos { get; set; }
        public int ScreenXPos { get; set; }
        public int ScreenYPos { get; set; }
        public int PacketNumber { get; set; }
        /// <summary>
        /// As a ushort, CalcTime can only hold values from 0 to 65535.
        /// </summary>
        public ushort CalcTime { get; set; }
        public List<SelbeVioAngleBlobJsonObject> Blobs { get; set; }
    }
    /// <summary>
    /// Leaf of the tree. It has no constructor and only value-type properties, so a new blob reads
    /// as zeros and false until it is filled.
    /// </summary>
    public class SelbeVioAngleBlobJsonObject
    {
        public int BlobId { get; set; }
        /// <summary>
        /// These four short values range from -32768 to 32767 and are copied without any scaling in
        /// either direction.
        /// </summary>
        public short Transparency { get; set; }
        public short BlobWidth { get; set; }
        public short EntryAngle { get; set; }
        public short ExitAngle { get; set; }
        /// <summary>
        /// These two flags are copied separately from EntryAngle and ExitAngle, so a round trip
        /// keeps each angle together with its own flag.
        /// </summary>
        public bool EntryValid { get; set; }
        public bool ExitValid { get; set; }
    }
}
