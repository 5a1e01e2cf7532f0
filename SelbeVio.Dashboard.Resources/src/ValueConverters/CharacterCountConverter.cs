/*
 * Turns a bound string into its length for display, so "abc" gives 3, while null and empty both
 * give 0. The value is cast to string, so a non-string value throws InvalidCastException.
 * Conversion runs one way only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SelbeVio.Dashboard.Resources.ValueConverters
{
    public class CharacterCountConverter: DependencyObject, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int ans = 0;
            if (string.IsNullOrEmpty((string) value))
                return ans;
            ans = ((string) value).Length;
            return ans;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
