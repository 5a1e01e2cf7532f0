/*
 * Maps a StatusType, or any value whose string form parses as one, to a report brush for WPF
 * bindings: Good gives DarkSeaGreen, Bad gives Khaki, and null or any other parsed member gives
 * SkyBlue.
 */
using SelbeVio.Dashboard.Resources.Helpers;
using SelbeVio.Dashboard.Test.ViewModels;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace SelbeVio.Dashboard.Test.ValueConverters
{
    [ValueConversion(typeof(StatusType), typeof(Brush))]
    public sealed class StatusTypeToReportColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (ConverterHelpers.IsNullValue(value) == false)
            {
                // The checks below compare the parsed result, not the raw value; text that fails
                // to parse throws instead of getting the default colour.
                if (ConverterHelpers.TryParseEnum(typeof(StatusType), value.ToString(), out object status) == false)
                {
                    throw new ArgumentException(nameof(value));
                }

                if (object.Equals(status, StatusType.Good))
                {
                    return Brushes.DarkSeaGreen;
                }

                if (object.Equals(status, StatusType.Bad))
                {
                    return Brushes.Khaki;
                }
            }

            return Brushes.SkyBlue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only source-to-target conversion is supported, so writing back through a two-way
            // binding throws.
            throw new NotImplementedException();
        }
    }
}
