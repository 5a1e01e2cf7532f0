/*
 * Turns a bound test status into the localized label for a pause/resume control: the "Resume" text
 * when the status is Paused, and the "Pause" text for any other status or for a value that counts
 * as null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Resources.Helpers;
using SelbeVio.Dashboard.Test.ViewModels;

namespace SelbeVio.Dashboard.Test.ValueConverters
{
    /// <summary>
    ///     Value converter which converts a status value in a pause or resume label.
    /// </summary>
    public sealed class TestStatusToPauseResumeLabel : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!value.IsNullValue())
            {
                // A non-null value whose text does not parse as a TestStatus throws instead of
                // falling back to the Pause label.
                if (!ConverterHelpers.TryParseEnum(typeof(TestStatus), value.ToString(), out object result))
                {
                    throw new ArgumentException(nameof(value));
                }

                if (Equals(result, TestStatus.Paused))
                {
                    return LocalizationProviderHelper.GetText("Resume");
                }
            }

            return LocalizationProviderHelper.GetText("Pause");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion is one-way; a label is never turned back into a status.
            throw new NotSupportedException();
        }
    }
}
