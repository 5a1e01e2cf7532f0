using ReactiveUI;
using SelbeVio;
using SelbeVio.Parsers;

namespace SelbeVio.Dashboard.Core.Models
{
    /// <summary>
    /// One GPIO line of the auxiliary port (Rx, Tx or Sel); mirrors GpioPort.
    /// </summary>
    public class ReactiveGpioPort : ReactiveObject
    {
        private GpioDirection direction;
        private GpioFunction uartFunction = GpioFunction.WakeOnSensorLow;

        public GpioDirection Direction { get => direction; set => this.RaiseAndSetIfChanged(ref direction, value); }
        public GpioFunction UartFunction { get => uartFunction; set => this.RaiseAndSetIfChanged(ref uartFunction, value); }
    }
}
