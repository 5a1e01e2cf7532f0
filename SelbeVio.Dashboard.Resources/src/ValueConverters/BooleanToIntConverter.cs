/*
 * Picks one of two integers from a "true|false" parameter string such as "100|0", based on the
 * boolean bound value. The parameter wins over DefaultParameter, which is used only when the
 * parameter is absent, is not a string, or is whitespace. The pair is parsed on every call, and
 * the result is a boxed int. ConvertBack is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SelbeVio.Dashboard.Resources.ValueConverters
{
    public sealed class BooleanToIntConverter : DependencyObject, IValueConverter
    {
        public static readonly DependencyProperty DefaultParameterProperty = DependencyProperty.Register(
            nameof(DefaultParameter), typeof(string), typeof(BooleanToIntConverter), new PropertyMetadata(default(string)));

        public string DefaultParameter
        {
            get { return (string)GetValue(DefaultParameterProperty); }
            set { SetValue(DefaultParameterProperty, value); }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // A non-string parameter, such as an int set in XAML, becomes null here and so falls
            // back to DefaultParameter.
            string stringParameter = parameter as string;
            if (string.IsNullOrWhiteSpace(stringParameter))
            {
                stringParameter = DefaultParameter;
                if (string.IsNullOrWhiteSpace(stringParameter))
                {
                    throw new ArgumentException(nameof(parameter));
                }
            }

            string[] values = stringParameter.Split('|');
            if (values.Length != 2)
            {
                throw new ArgumentException(nameof(parameter));
            }

            int t = 0, f = 0;
            try
            {
                // Convert.ToInt32 without a format provider uses the current culture. "1.5" or an
                // out-of-range number fails and is rethrown as ArgumentException.
                t = System.Convert.ToInt32(values[0]);
                f = System.Convert.ToInt32(values[1]);
            }
            catch (Exception)
            {
                throw new ArgumentException("Invalid Parameters");
            }
            // Convert.ToBoolean accepts bools, "True"/"False" strings and numbers, where nonzero
            // counts as true. With "100|0", true yields 100 and false yields 0.
            return System.Convert.ToBoolean(value) ? t : f;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
