/*
 * Models two UART ports and a set of three GPIO pins, and converts between their named settings
 * and the packed values used in device reports. AuxiliaryPort keeps stop bits, parity, data bits,
 * baud rate and three mirror flags in separate fields that XML and JSON serialize. MirrorFlag and
 * Parameters pack those fields into one byte and one 32-bit word, and both serializers leave these
 * two properties out. GpioPort packs its direction and function into one byte the same way. The
 * read handler sets the packed properties from a reply, and the write handler reads them back when
 * building the outgoing report.
 */
using System;
using System.Xml.Serialization;
using Newtonsoft.Json;
using SelbeVio.Parsers;

namespace SelbeVio
{
    public class AuxiliaryPort
    {
        [XmlElement("Enable")]
        public bool Enable
        {
            get { return enable; }
            set { enable = value; }
        }

        [XmlElement("Function")]
        public AuxPortFunction Function
        {
            get { return function; }
            set { function = value; }
        }

        [XmlElement("TouchMirrorEnable")]
        public bool TouchFlag
        {
            get { return touchFlag; }
            set { touchFlag = value; }
        }

        [XmlElement("ShapeMirrorEnable")]
        public bool ShapeFlag
        {
            get { return shapeFlag; }
            set { shapeFlag = value; }
        }

        [XmlElement("KeepAliveMirrorEnable")]
        public bool KeepAliveFlag
        {
            get { return keepAliveFlag; }
            set { keepAliveFlag = value; }
        }

        /// <summary>
        /// Bit 0 is touch, bit 1 is shape and bit 2 is keep-alive; the setter ignores bits 3 to 7.
        /// Example: setting 0x0D sets touch and keep-alive and clears shape, and the getter then
        /// returns 0x05.
        /// </summary>
        [XmlIgnore()]
        [JsonIgnore()]
        public byte MirrorFlag
        {
            get { return GetMirrorFlags(touchFlag, shapeFlag, keepAliveFlag); }
            set
            {
                touchFlag = GetTouchBit(value);
                shapeFlag = GetShapeBit(value);
                keepAliveFlag = GetKeepAliveBit(value);

            }
        }
        [XmlElement("StopBits")]
        public StopBits StopBits
        {
            get { return stopBits; }
            set { stopBits = value; }
        }

        [XmlElement("Parity")]
        public Parity Parity
        {
            get { return parity; }
            set { parity = value; }
        }

        [XmlElement("DataBits")]
        public DataBits DataBits
        {
            get { return dataBits; }
            set { dataBits = value; }
        }

        [XmlElement("BaudRate")]
        public uint BaudRate
        {
            get { return baudRate; }
            set { baudRate = value; }
        }
        /// <summary>
        /// Bit 31 holds stop bits, bits 29-30 parity, bit 28 data bits and bits 0-27 the baud rate.
        /// Example: with all three enum values at zero and a rate of 115200 (0x1C200), the word is
        /// 0x0001C200, and setting that word gives the same four values back. A rate above
        /// 0x0FFFFFFF loses its top bits in both directions.
        /// </summary>
        [XmlIgnore()]
        [JsonIgnore()]
        public uint Parameters
        {
            get { return GetParameter(stopBits, parity, dataBits, baudRate); }
            set
            {
                stopBits = GetStopBits(value);
                parity = GetParity(value);
                dataBits = GetDataBits(value);
                baudRate = GetBaudRate(value);
            }
        }

        /// <summary>
        /// Has no XmlElement attribute, so XML uses the property name; the byte is copied unchanged
        /// between the report and this object.
        /// </summary>
        public byte CustomField
        {
            get { return customField; }
            set { customField = value; }
        }

        /// <summary>
        /// Restores the same defaults as the field initializers; function and customField keep
        /// their values.
        /// </summary>
        public void Reset()
        {
            enable = false;
            stopBits = StopBits.One;
            parity = Parity.None;
            dataBits = DataBits.Seven;
            baudRate = 115200;
            touchFlag = false;
            shapeFlag = false;
            keepAliveFlag = false;
        }

        static UInt32 GetBaudRate(UInt32 parameter) { return parameter & 0xFFFFFFF; }

        /// <summary>
        /// Each extractor shifts its field down and masks it to the field's width, so data bits and
        /// stop bits can only come out as 0 or 1, and parity as 0 to 3.
        /// </summary>
        static DataBits GetDataBits(UInt32 parameter) { return (DataBits)((parameter >> 28) & 1); }

        static Parity GetParity(UInt32 parameter) { return (Parity)((parameter >> 29) & 3); }

        static StopBits GetStopBits(UInt32 parameter) { return (StopBits)((parameter >> 31) & 1); }

        /// <summary>
        /// This is the inverse of the extractors, but only the baud rate is masked; the enum values
        /// round-trip only if they fit their widths (data bits 0-1, parity 0-3, stop bits 0-1).
        /// </summary>
        static UInt32 GetParameter(StopBits stopBits, Parity parity, DataBits dataBits, uint baudRate) { return (UInt32)(((byte)stopBits << 31) | ((byte)parity << 29) | ((byte)dataBits << 28) | ((uint)(baudRate & 0xFFFFFFF))); }
        /// <summary>
        /// Maps a BaudRates member to bits per second; any member without its own case yields
        /// 115200.
        /// </summary>
        static UInt32 convertBaudRateToUint(BaudRates baudRate)
        {
            uint baudRateVal;
            switch (baudRate)
            {
                case BaudRates.Baud2400:
                    baudRateVal = 2400;
                    break;
                case BaudRates.Baud4800:
                    baudRateVal = 4800;
                    break;
                case BaudRates.Baud9600:
                    baudRateVal = 9600;
                    break;
                case BaudRates.Baud14400:
                    baudRateVal = 14400;
                    break;
                case BaudRates.Baud19200:
                    baudRateVal = 19200;
                    break;
                case BaudRates.Baud38400:
                    baudRateVal = 38400;
                    break;
                case BaudRates.Baud57600:
                    baudRateVal = 57600;
                    break;
                case BaudRates.Baud128000:
                    baudRateVal = 128000;
                    break;
                case BaudRates.Baud256000:
                    baudRateVal = 256000;
                    break;
                default:
                    baudRateVal = 115200;
                    break;
            }

            return baudRateVal;
        }

        static bool GetTouchBit(byte parameter) { return (parameter & 0x1) == 0x1; }
        static bool GetShapeBit(byte parameter) { return (parameter & 0x2) == 0x2; }
        static bool GetKeepAliveBit(byte parameter) { return (parameter & 0x4) == 0x4; }
        /// <summary>
        /// Builds the byte from zero, so bits 3 to 7 are always clear and the result round-trips
        /// through the three bit tests above.
        /// </summary>
        static byte GetMirrorFlags(bool touchBit, bool shapeBit, bool keepAliveBit)
        {
            byte value = 0x0;
            if (touchBit)
                value |= (byte)0x1;
            if (shapeBit)
                value |= (byte)0x2;
            if (keepAliveBit)
                value |= (byte)0x4;

            return value;
        }

        #region data members
        bool enable;
        AuxPortFunction function;
        bool touchFlag;
        bool shapeFlag;
        bool keepAliveFlag;
        StopBits stopBits = StopBits.One;
        Parity parity = Parity.None;
        DataBits dataBits = DataBits.Seven;
        UInt32 baudRate = 115200;
        byte customField;

        #endregion


    }

    /// <summary>
    /// Holds one GPIO pin setting. Bit 0 of the packed UartGpio byte is the direction and bits 1-6
    /// are the function; both are exposed separately for serialization.
    /// </summary>
    public class GpioPort
    {
        [XmlElement("Direction")]
        public GpioDirection Direction
        {
            get { return direction; }
            set { direction = value; }
        }

        [XmlElement("Function")]
        public GpioFunction UartFunction
        {
            get { return uartFunction; }
            set { uartFunction = value; }
        }

        [XmlIgnore()]
        [JsonIgnore()]
        public byte UartGpio
        {
            get { return GetUartGPIO(direction, uartFunction); } 
            set
            {
                direction = GetDirectionBit(value);
                uartFunction = GetFunction(value);
            }
        }

        /// <summary>
        /// Takes bits 1-6 and drops bit 7. Example: for 0x0B, (0x0B &gt;&gt; 1) &amp; 0x3F gives
        /// function 5, and bit 0 being set makes the direction Output.
        /// </summary>
        GpioFunction GetFunction(byte value)
        {
            return (GpioFunction)((byte)((value >> 1) & 0x3F));
        }
        /// <summary>
        /// Any byte with bit 0 set means Output; every other byte means Input.
        /// </summary>
        GpioDirection GetDirectionBit(byte value)
        {
            if ((value & 0x1) == 0x1)
            {
                return GpioDirection.Output;
            }
            return GpioDirection.Input;
        }
        /// <summary>
        /// Shifts the function into bits 1-7 and ORs the direction into bit 0. Unpacking gives the
        /// same values back only when Input and Output are 0 and 1 and the function fits in six
        /// bits.
        /// </summary>
        byte GetUartGPIO(GpioDirection direction, GpioFunction uartFunction) { return (byte)(((byte)((byte)uartFunction << 1) & 0xFF) | (byte)direction); }

        #region data members
        GpioDirection direction;
        GpioFunction uartFunction = GpioFunction.WakeOnSensorLow;

        #endregion
    }

    /// <summary>
    /// Root object for the auxiliary port settings. All five port properties start null, and the
    /// write handler refuses to format a report when either UART port is null.
    /// </summary>
    [Serializable]
    public class AuxiliaryPortData
    {

        [XmlElement("UartRS232")]
        public AuxiliaryPort Port1 { get; set; }

        [XmlElement("UartTTL")]
        public AuxiliaryPort Port2 { get; set; }

        public bool GpioEnable { get; set; }
        public GpioPort GpioRx { get; set; }
        public GpioPort GpioTx { get; set; }
        public GpioPort GpioSel { get; set; }
    }
}
