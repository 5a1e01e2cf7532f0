/*
 * Concrete numeric text boxes, one per .NET numeric type, each overriding the defaults of
 * TypeMinimum and TypeMaximum with that type's full range in its static constructor, so an unset
 * Minimum or Maximum falls back to the type's limits. The second type argument is the wider type
 * ValidationCore reparses into when TNumber overflows; where it equals TNumber, an overflow is
 * reported with the format message.
 */
using System;
using System.Windows;

namespace SelbeVio.Dashboard.Resources.Controls {
    /// <summary>
    /// Text "200" overflows sbyte, parses as long 200, lies above the maximum 127 and fails with
    /// MaxValueLE showing "127".
    /// </summary>
    public class SByteTextBox : IntegerTextBox<sbyte, long> {
        static SByteTextBox() {
            // The boxed default has to be exactly of type TNumber, as WPF rejects a default whose
            // type differs from the registered property type; sbyte.MinValue already is an sbyte.
            TypeMinimumPropertyKey.OverrideMetadata(typeof(SByteTextBox), new FrameworkPropertyMetadata(sbyte.MinValue));
            TypeMaximumPropertyKey.OverrideMetadata(typeof(SByteTextBox), new FrameworkPropertyMetadata(sbyte.MaxValue));
        }
    }

    public class ByteTextBox : IntegerTextBox<byte, long> {
        static ByteTextBox() {
            TypeMinimumPropertyKey.OverrideMetadata(typeof(ByteTextBox), new FrameworkPropertyMetadata(byte.MinValue));
            TypeMaximumPropertyKey.OverrideMetadata(typeof(ByteTextBox), new FrameworkPropertyMetadata(byte.MaxValue));
        }
    }

    public class Int16TextBox : IntegerTextBox<Int16, long> {
        static Int16TextBox() {
            TypeMinimumPropertyKey.OverrideMetadata(typeof(Int16TextBox), new FrameworkPropertyMetadata(Int16.MinValue));
            TypeMaximumPropertyKey.OverrideMetadata(typeof(Int16TextBox), new FrameworkPropertyMetadata(Int16.MaxValue));
        }
    }

    public class UInt16TextBox : IntegerTextBox<UInt16, long> {
        static UInt16TextBox() {
            TypeMinimumPropertyKey.OverrideMetadata(typeof(UInt16TextBox), new FrameworkPropertyMetadata(UInt16.MinValue));
            TypeMaximumPropertyKey.OverrideMetadata(typeof(UInt16TextBox), new FrameworkPropertyMetadata(UInt16.MaxValue));
        }
    }

    public class Int32TextBox : IntegerTextBox<Int32, long> {
        static Int32TextBox() {
            TypeMinimumPropertyKey.OverrideMetadata(typeof(Int32TextBox), new FrameworkPropertyMetadata(Int32.MinValue));
            TypeMaximumPropertyKey.OverrideMetadata(typeof(Int32TextBox), new FrameworkPropertyMetadata(Int32.MaxValue));
        }
    }

    /// <summary>
    /// Text "-1" overflows UInt32, parses as long -1, lies below the minimum 0 under GE and fails
    /// with MinValueGE showing "0".
    /// </summary>
    public class UInt32TextBox : IntegerTextBox<UInt32, long> {
        static UInt32TextBox() {
            TypeMinimumPropertyKey.OverrideMetadata(typeof(UInt32TextBox), new FrameworkPropertyMetadata(UInt32.MinValue));
            TypeMaximumPropertyKey.OverrideMetadata(typeof(UInt32TextBox), new FrameworkPropertyMetadata(UInt32.MaxValue));
        }
    }

    /// <summary>
    /// Int64 and long are the same type, so overflowing text such as one past Int64.MaxValue goes
    /// straight to the format message.
    /// </summary>
    public class Int64TextBox : IntegerTextBox<Int64, long> {
        static Int64TextBox() {
            TypeMinimumPropertyKey.OverrideMetadata(typeof(Int64TextBox), new FrameworkPropertyMetadata(Int64.MinValue));
            TypeMaximumPropertyKey.OverrideMetadata(typeof(Int64TextBox), new FrameworkPropertyMetadata(Int64.MaxValue));
        }
    }

    /// <summary>
    /// The same holds here: any overflow, negative text included, yields the format message.
    /// </summary>
    public class UInt64TextBox : IntegerTextBox<UInt64, UInt64> {
        static UInt64TextBox() {
            TypeMinimumPropertyKey.OverrideMetadata(typeof(UInt64TextBox), new FrameworkPropertyMetadata(UInt64.MinValue));
            TypeMaximumPropertyKey.OverrideMetadata(typeof(UInt64TextBox), new FrameworkPropertyMetadata(UInt64.MaxValue));
        }
    }

    /// <summary>
    /// Single uses double as the wider type for the overflow branch, and its bounds appear in
    /// messages with the Decimals-driven "F" format.
    /// </summary>
    public class SingleTextBox : FloatingPointTextBox<Single, double> {
        static SingleTextBox() {
            TypeMinimumPropertyKey.OverrideMetadata(typeof(SingleTextBox), new FrameworkPropertyMetadata(Single.MinValue));
            TypeMaximumPropertyKey.OverrideMetadata(typeof(SingleTextBox), new FrameworkPropertyMetadata(Single.MaxValue));
        }
    }

    public class DoubleTextBox : FloatingPointTextBox<double, double> {
        static DoubleTextBox() {
            TypeMinimumPropertyKey.OverrideMetadata(typeof(DoubleTextBox), new FrameworkPropertyMetadata(Double.MinValue));
            TypeMaximumPropertyKey.OverrideMetadata(typeof(DoubleTextBox), new FrameworkPropertyMetadata(Double.MaxValue));
        }
    }

    public class DecimalTextBox : FloatingPointTextBox<decimal, decimal> {
        static DecimalTextBox() {
            TypeMinimumPropertyKey.OverrideMetadata(typeof(DecimalTextBox), new FrameworkPropertyMetadata(Decimal.MinValue));
            TypeMaximumPropertyKey.OverrideMetadata(typeof(DecimalTextBox), new FrameworkPropertyMetadata(Decimal.MaxValue));
        }
    }
}
