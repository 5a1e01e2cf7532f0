// Stand-in for the WPFLocalizeExtension library: only the members this program uses.
// LocExtension is a plain class here (not a XAML markup extension), so GetLocalizedValue loads
// no WPF assembly and also runs where WPF cannot load.
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using WPFLocalizeExtension.Engine;

namespace WPFLocalizeExtension.Extensions
{
    public class LocExtension
    {
        /// <summary>
        /// The localized value for a key "Assembly:Resource:Key" in targetCulture (the
        /// dictionary's culture when null). A converter, when given, must be a WPF
        /// IValueConverter; it turns the resource value into T with converterParameter. Returns
        /// default(T) when the key is missing or its value is not a T.
        /// </summary>
        public static T GetLocalizedValue<T>(string key, CultureInfo targetCulture = null, object converter = null, object converterParameter = null)
        {
            var culture = targetCulture ?? LocalizeDictionary.Instance.Culture;
            var value = LocalizeDictionary.Instance.GetLocalizedObject(key, culture);

            if (converter != null)
            {
                value = Convert(converter, value, typeof(T), converterParameter, culture);
            }

            return value is T result ? result : default(T);
        }

        // Kept apart so that GetLocalizedValue itself references no WPF type.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static object Convert(object converter, object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((System.Windows.Data.IValueConverter)converter).Convert(value, targetType, parameter, culture);
        }
    }
}
