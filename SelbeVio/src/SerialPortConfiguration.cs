/*
 * Describes a serial port to use: its name, whether to open it, and the line settings held in
 * PortConfiguration. Two PortConfiguration objects can be compared with Equals.
 */
using HidLibrary;
using System;
using System.IO.Ports;

namespace SelbeVio
{
    public class SerialPortConfiguration
    {
        /// <summary>
        /// Leaves Name and PortConfiguration null and OpenPort false.
        /// </summary>
        public SerialPortConfiguration()
        {
        }

        public SerialPortConfiguration(string name)
        {
            this.Name = name;
            // Naming a port marks it to be opened.
            this.OpenPort = true;
        }

        public string Name { get; set; }

        public bool OpenPort { get; set; }

        public PortConfiguration PortConfiguration { get; set; }
    }

    /// <summary>
    /// Equals compares all seven fields, timeouts included; null is unequal.
    /// </summary>
    public class PortConfiguration : IEquatable<PortConfiguration>
    {
        public BaudRates BaudRate { get; set; }

        public Parity Parity { get; set; }

        public Int32 DataBits { get; set; }

        public StopBits StopBits { get; set; }

        public Handshake Handshake { get; set; }

        /// <summary>
        /// Both timeouts start at 500 and take part in Equals.
        /// </summary>
        public Int32 ReadTimeout { get; set; } = 500;

        public Int32 WriteTimeout { get; set; } = 500;

        public bool Equals(PortConfiguration other)
        {
            // The null check comes first, so the member comparisons never read from a null other.
            return other != null &&
                this.BaudRate == other.BaudRate &&
                this.Parity == other.Parity &&
                this.DataBits == other.DataBits &&
                this.StopBits == other.StopBits &&
                this.Handshake == other.Handshake &&
                this.ReadTimeout == other.ReadTimeout &&
                this.WriteTimeout == other.WriteTimeout;
        }
    }
}
