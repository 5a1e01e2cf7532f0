/*
 * Copies settings between the device library's types and the ReactiveUI objects the pages bind to,
 * field by field, and each call builds a new object. The screen mask pair recomputes the right and
 * bottom edges between positions and margins. The alternate transform narrows its four values to
 * float. The matrix, auxiliary ports and GPIO ports copy their values unchanged.
 */
using SelbeVio.Models;

namespace SelbeVio.Dashboard.Core.Models
{
    /// <summary>
    /// Conversions between the device's settings types and the reactive ones the pages edit.
    /// </summary>
    public static class ReactiveConversionExtensions
    {
        /// <summary>
        /// The device stores the right and bottom edges as positions (percent from the left and
        /// top); the reactive mask holds them as margins from the right and bottom.
        /// </summary>
        public static ReactiveScreenMask ConvertToReactiveScreenMask(this ScreenMask mask)
        {
            // A null mask gives an all-zero reactive mask. Otherwise a device Right of 80 and
            // Bottom of 90 become margins of 20 and 10, while Left and Top pass through unchanged.
            return mask == null
                ? new ReactiveScreenMask()
                : new ReactiveScreenMask(mask.Left, mask.Top, 100 - mask.Right, 100 - mask.Bottom);
        }

        /// <summary>
        /// Inverse of ConvertToReactiveScreenMask: margins of 20 and 10 become positions 80 and 90
        /// again. There is no null check, so a null mask throws on reading Left.
        /// </summary>
        public static ScreenMask ConvertToSelbeVioScreenMask(this ReactiveScreenMask mask)
        {
            return new ScreenMask
            {
                Left = mask.Left,
                Top = mask.Top,
                Right = 100 - mask.Right,
                Bottom = 100 - mask.Bottom
            };
        }

        public static ReactiveMatrix ConvertToReactiveMatrix(this TransformMatrix m)
        {
            return new ReactiveMatrix
            {
                M11 = m.M11, M12 = m.M12, M13 = m.M13,
                M21 = m.M21, M22 = m.M22, M23 = m.M23,
                M31 = m.M31, M32 = m.M32, M33 = m.M33
            };
        }

        public static ReactiveAltTransform ConvertToReactiveAltTransform(this AltTransform t)
        {
            // Each value is cast to float, so any precision beyond float's is lost here.
            return new ReactiveAltTransform((float)t.OffsetX, (float)t.OffsetY, (float)t.GainX, (float)t.GainY);
        }

        public static ReactiveAuxiliaryPort ConvertToReactiveAuxiliaryPort(this AuxiliaryPort port)
        {
            return new ReactiveAuxiliaryPort
            {
                Enable = port.Enable,
                Function = port.Function,
                TouchFlag = port.TouchFlag,
                ShapeFlag = port.ShapeFlag,
                KeepAliveFlag = port.KeepAliveFlag,
                StopBits = port.StopBits,
                Parity = port.Parity,
                DataBits = port.DataBits,
                BaudRate = port.BaudRate,
                CustomField = port.CustomField
            };
        }

        /// <summary>
        /// Copies the same ten fields as ConvertToReactiveAuxiliaryPort, and both lists must match
        /// the fields of ReactiveAuxiliaryPort.
        /// </summary>
        public static AuxiliaryPort ConvertToAuxiliaryPort(this ReactiveAuxiliaryPort port)
        {
            return new AuxiliaryPort
            {
                Enable = port.Enable,
                Function = port.Function,
                TouchFlag = port.TouchFlag,
                ShapeFlag = port.ShapeFlag,
                KeepAliveFlag = port.KeepAliveFlag,
                StopBits = port.StopBits,
                Parity = port.Parity,
                DataBits = port.DataBits,
                BaudRate = port.BaudRate,
                CustomField = port.CustomField
            };
        }

        public static ReactiveGpioPort ConvertToReactiveGpioPort(this GpioPort port)
        {
            return new ReactiveGpioPort { Direction = port.Direction, UartFunction = port.UartFunction };
        }

        public static GpioPort ConvertToGpioPort(this ReactiveGpioPort port)
        {
            return new GpioPort { Direction = port.Direction, UartFunction = port.UartFunction };
        }
    }
}
