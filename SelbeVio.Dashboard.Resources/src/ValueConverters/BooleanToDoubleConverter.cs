/*
 * Maps a boolean binding value to one of two doubles taken from a "true|false" string such as
 * "1|0.5". Convert reads the converter parameter first and uses the DefaultParameter dependency
 * property only when that parameter is missing, is not a string, or is whitespace. Both numbers
 * are parsed on every call. Conversion runs one way only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SelbeVio.Dashboard.Resources.ValueConverters
{
    /// <summary>
    /// Derives from DependencyObject so DefaultParameter can be set or bound in XAML when the
    /// converter is declared as a resource.
    /// </summary>
    public sealed class BooleanToDoubleConverter : DependencyObject, IValueConverter
    {
        public static readonly DependencyProperty DefaultParameterProperty = DependencyProperty.Register(
            nameof(DefaultParameter), typeof(string), typeof(BooleanToDoubleConverter), new PropertyMetadata(default(string)));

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

            string stringParameter = parameter as string;
            if (string.IsNullOrWhiteSpace(stringParameter))
            {
                stringParameter = DefaultParameter;
                if (string.IsNullOrWhiteSpace(stringParameter))
                {
                    throw new ArgumentException(nameof(parameter));
                }
            }

            // Exactly one '|' is accepted, so "1" and "1|0|2" both throw.
            string[] values = stringParameter.Split('|');
            if (values.Length != 2)
            {
                throw new ArgumentException(nameof(parameter));
            }

            double t = 0.0, f = 0.0;
            try
            {
                // en-US parsing keeps '.' as the decimal separator whatever the UI culture. With
                // "1|0.5", true gives 1.0 and false gives 0.5. Any parse failure is rethrown as
                // ArgumentException without the inner exception.
                t = System.Convert.ToDouble(values[0], new CultureInfo("en-US"));
                f = System.Convert.ToDouble(values[1], new CultureInfo("en-US"));
            }
            catch (Exception)
            {
                throw new ArgumentException("Invalid Parameters");
            }
            return System.Convert.ToBoolean(value) ? t : f;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
