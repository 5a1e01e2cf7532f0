namespace SelbeVio.Dashboard.Resources.Helpers
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Shared checks of the value converters.
    /// </summary>
    public static class ConverterHelpers
    {
        /// <summary>
        /// True when every value is the boolean true; a value that is not a bool counts as false.
        /// </summary>
        public static bool AndOperation(object[] values)
        {
            return values.All(v => v is bool b && b);
        }

        /// <summary>
        /// True when any value is the boolean true.
        /// </summary>
        public static bool OrOperation(object[] values)
        {
            return values.Any(v => v is bool b && b);
        }

        /// <summary>
        /// True for null and for the placeholders WPF passes before a binding has a value.
        /// </summary>
        public static bool IsNullValue(this object value)
        {
            return value == null || value == DependencyProperty.UnsetValue || value is DBNull;
        }

        /// <summary>
        /// Parses an enum member name (case-insensitive) or number of enumType.
        /// </summary>
        public static bool TryParseEnum(Type enumType, string text, out object result)
        {
            return Enum.TryParse(enumType, text, true, out result);
        }

        /// <summary>
        /// Parses a brush as XAML writes it: a colour name such as "Red" or a value such as
        /// "#FF00FF00".
        /// </summary>
        public static bool TryParseBrush(string text, out Brush brush)
        {
            try
            {
                brush = new BrushConverter().ConvertFromInvariantString(text) as Brush;
            }
            catch (Exception)
            {
                brush = null;
            }

            return brush != null;
        }
    }
}
