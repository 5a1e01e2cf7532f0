/*
 * Holds the settings of one auxiliary serial port as change-notifying properties. Each setter goes
 * through RaiseAndSetIfChanged, so bound views hear of a new value, and setting an equal value
 * raises nothing. ConvertToReactiveAuxiliaryPort and ConvertToAuxiliaryPort copy all ten fields
 * one by one, so a field added here must also be added to both of them.
 */
using ReactiveUI;
using SelbeVio;
using SelbeVio.Parsers;

namespace SelbeVio.Dashboard.Core.Models
{
    /// <summary>
    /// One auxiliary serial port of the device (the RS232 or the TTL one) as the configuration
    /// pages edit it; mirrors AuxiliaryPort.
    /// </summary>
    public class ReactiveAuxiliaryPort : ReactiveObject
    {
        private bool enable;
        private AuxPortFunction function;
        private bool touchFlag;
        private bool shapeFlag;
        private bool keepAliveFlag;
        /// <summary>
        /// These defaults hold until a conversion overwrites them: one stop bit, no parity, seven
        /// data bits and 115200 baud. Enable, Function, the three flags and CustomField start at
        /// their type defaults.
        /// </summary>
        private StopBits stopBits = StopBits.One;
        private Parity parity = Parity.None;
        private DataBits dataBits = DataBits.Seven;
        private uint baudRate = 115200;
        private byte customField;

        public bool Enable { get => enable; set => this.RaiseAndSetIfChanged(ref enable, value); }
        public AuxPortFunction Function { get => function; set => this.RaiseAndSetIfChanged(ref function, value); }
        public bool TouchFlag { get => touchFlag; set => this.RaiseAndSetIfChanged(ref touchFlag, value); }
        public bool ShapeFlag { get => shapeFlag; set => this.RaiseAndSetIfChanged(ref shapeFlag, value); }
        public bool KeepAliveFlag { get => keepAliveFlag; set => this.RaiseAndSetIfChanged(ref keepAliveFlag, value); }
        public StopBits StopBits { get => stopBits; set => this.RaiseAndSetIfChanged(ref stopBits, value); }
        public Parity Parity { get => parity; set => this.RaiseAndSetIfChanged(ref parity, value); }
        public DataBits DataBits { get => dataBits; set => this.RaiseAndSetIfChanged(ref dataBits, value); }
        public uint BaudRate { get => baudRate; set => this.RaiseAndSetIfChanged(ref baudRate, value); }
        public byte CustomField { get => customField; set => this.RaiseAndSetIfChanged(ref customField, value); }
    }
}
