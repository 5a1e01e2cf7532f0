using Newtonsoft.Json;
using SelbeVio.Models;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SelbeVio
{
    /// <summary>
    /// A SelbeVio Sensor Bar.
    /// </summary>
    [Serializable]
    public class SensorBar
    {
        /// <summary>
        /// A collection of cameras.
        /// </summary>
        private List<Camera> cameras = new List<Camera>();

        /// <summary>
        /// Creates a new sensor bar with revision 0 and id 0.
        /// </summary>
        public SensorBar()
        {
            // Version starts as a default SelbeVioVersion, so Revision can be read straight
            // away. Revision calls Version.ToString, so Version must not be null when it is read.
            this.Id = 0;
            this.Version = new SelbeVioVersion();
        }

        /// <summary>
        /// Creates a new sensor bar from id and revision.
        /// </summary>
        /// <param name="id">The sensor bar id.</param>
        public SensorBar(int id)
        {
            this.Id = id;
            Version = new SelbeVioVersion();
        }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public byte Status { get; set; }

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        [XmlAttribute("Id")]
        public int Id { get; set; }

        /// <summary>
        /// Left out of XML and JSON. The version is saved through the Revision string instead.
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public SelbeVioVersion Version { get; set; }

        /// <summary>
        /// Gets or Sets the Revision.
        /// </summary>
        [XmlAttribute("Revision")]
        public string Revision
        {
            get
            {
                return Version.ToString();
            }

            set
            {
                // Setting Revision replaces Version with one built from the string. The getter
                // formats it back, so the two always stay in step.
                this.Version = new SelbeVioVersion(value);
            }
        }

        /// <summary>
        /// Gets or sets a list of cameras.
        /// </summary>
        [XmlElement("Camera")]
        public List<Camera> Cameras
        {
            // Get-only. XmlSerializer fills the existing list, so the field initializer must keep
            // it non-null.
            get
            {
                return this.cameras;
            }
        }

        public Camera GetCameraById(int id)
        {
            foreach (Camera c in Cameras)
            {
                // Null entries are skipped. With duplicate ids, the first match in list order is
                // returned.
                if (c != null && id == c.Id)
                {
                    return c;
                }
            }
            return null;
        }
    }
}
