/*
 * Adds a Decimals setting to the numeric text box for fractional types. Changing it revalidates at
 * once, without waiting for a first validation, and its only other effect is the "F" format used
 * for bounds shown in validation messages.
 */
using System;
using System.Windows;

namespace SelbeVio.Dashboard.Resources.Controls {
    public abstract class FloatingPointTextBox<TNumber, TOverflow> : IntegerTextBox<TNumber, TOverflow> where TNumber : struct, IComparable, IFormattable, IConvertible, IComparable<TNumber>, IEquatable<TNumber>
                                                                                                         where TOverflow : struct, IComparable, IFormattable, IConvertible, IComparable<TOverflow>, IEquatable<TOverflow> {
        public int Decimals {
            get {
                return (int)GetValue(DecimalsProperty);
            }
            set {
                SetValue(DecimalsProperty, value);
            }
        }

        public static readonly DependencyProperty DecimalsProperty = DependencyProperty.Register("Decimals", typeof(int), typeof(IntegerTextBox<TNumber, TOverflow>),
            new PropertyMetadata(0, new PropertyChangedCallback(OnDecimalsChanged)));

        private static void OnDecimalsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            FloatingPointTextBox<TNumber, TOverflow> textBox = (FloatingPointTextBox<TNumber, TOverflow>)d;

            if (textBox != null) {
                textBox.UpdateValidators();
            }
        }

        /// <summary>
        /// With Decimals 2 the format is "F2", so a maximum of 5 appears as 5.00 in error messages,
        /// with the decimal separator of the current culture.
        /// </summary>
        protected override string GetFormatString() { return "F" + Decimals.ToString(); }
    }
}
