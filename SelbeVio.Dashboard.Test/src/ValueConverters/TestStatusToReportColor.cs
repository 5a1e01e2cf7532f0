/*
 * Maps a TestStatus, or any value whose string form parses as one, to a brush for WPF bindings:
 * Failed gives Red, Passed gives Green, and null or any other parsed member gives Black.
 */
using SelbeVio.Dashboard.Resources.Helpers;
using SelbeVio.Dashboard.Test.ViewModels;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace SelbeVio.Dashboard.Test.ValueConverters
{
    [ValueConversion(typeof(TestStatus), typeof(Brush))]
    public sealed class TestStatusToReportColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (ConverterHelpers.IsNullValue(value) == false)
            {
                // The checks below compare the parsed result, not the raw value; text that fails
                // to parse throws rather than yielding Black.
                if (ConverterHelpers.TryParseEnum(typeof(TestStatus), value.ToString(), out object status) == false)
                {
                    throw new ArgumentException(nameof(value));
                }

                if (object.Equals(status, TestStatus.Failed))
                {
                    return Brushes.Red;
                }

                if (object.Equals(status, TestStatus.Passed))
                {
                    return Brushes.Green;
                }
            }

            return Brushes.Black;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only source-to-target conversion is supported, so writing back through a two-way
            // binding throws.
            throw new NotImplementedException();
        }
    }
}
