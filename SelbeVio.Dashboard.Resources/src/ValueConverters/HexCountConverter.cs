/*
 * Counts the bytes in a hex string written as digit pairs, rounding an odd digit count up. Spaces
 * are removed first, so "AB CD E" becomes "ABCDE" and yields 3, while null or empty yields 0.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SelbeVio.Dashboard.Resources.ValueConverters
{
    public class HexCountConverter : DependencyObject, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int ans = 0;
            if (string.IsNullOrEmpty((string)value))
                return ans;
            var valString = (string)value;
            // Only space characters are stripped, so tabs or line breaks still count toward the
            // length.
            valString = valString.Replace(" ", "");
            ans = (int)Math.Ceiling(valString.Length/2.0);
            return ans;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

}
