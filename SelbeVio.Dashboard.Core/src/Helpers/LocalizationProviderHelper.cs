using System;
using System.Globalization;
using WPFLocalizeExtension.Extensions;

namespace SelbeVio.Dashboard.Core.Helpers
{
    /// <summary>
    /// Reads the dashboard's texts from the Translations resources of SelbeVio.Dashboard.Resources
    /// in the current UI language.
    /// </summary>
    public static class LocalizationProviderHelper
    {
        private const string TranslationsPrefix = "SelbeVio.Dashboard.Resources:Translations:";

        /// <summary>
        /// The value stored under the key in Translations, e.g. "Hover".GetLocalizedValue&lt;string&gt;().
        /// </summary>
        public static T GetLocalizedValue<T>(this string key)
        {
            return LocExtension.GetLocalizedValue<T>(TranslationsPrefix + key, null, null);
        }

        /// <summary>
        /// The text stored under the key; an empty string when there is none.
        /// </summary>
        public static string GetText(string key)
        {
            return GetLocalizedValue<string>(key) ?? string.Empty;
        }

        /// <summary>
        /// The text stored under the key with its {0}, {1}, ... places filled from args.
        /// </summary>
        public static string GetFormattedText(string key, params object[] args)
        {
            return string.Format(CultureInfo.CurrentCulture, GetText(key), args);
        }
    }
}
