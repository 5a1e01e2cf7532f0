/*
 * Produces a Brush for a binding from either a Color or a brush string. A Color becomes a new
 * SolidColorBrush on every call. A string is handed to ConverterHelpers.TryParseBrush and throws
 * if that fails, and any other value type throws. Conversion runs one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using SelbeVio.Dashboard.Resources.Helpers;

namespace SelbeVio.Dashboard.Resources.ValueConverters
{
    public sealed class ColorToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // The target type must be exactly Brush, so a target property typed as SolidColorBrush
            // or object throws here.
            if (targetType != typeof(Brush))
            {
                throw new ArgumentNullException(nameof(targetType));
            }

            var valueType = value.GetType();
            if (valueType == typeof(Color))
            {
                return new SolidColorBrush((Color)value);
            }

            if (valueType == typeof(string))
            {
                Brush brush;
                if (!ConverterHelpers.TryParseBrush((string)value, out brush))
                {
                    throw new ArgumentException(nameof(value));
                }
                return brush;
            }

            throw new ArgumentNullException(nameof(value));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
