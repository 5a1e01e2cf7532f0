using SelbeVio.Dashboard.Core.Helpers;

namespace SelbeVio.Dashboard.Core.Extensions
{
    public static class LocalizationExtensions
    {
        /// <summary>
        /// The text stored under the key in Translations, or the key itself when there is none.
        /// </summary>
        public static string GetTextOrKey(this string key)
        {
            var text = LocalizationProviderHelper.GetText(key);
            return string.IsNullOrEmpty(text) ? key : text;
        }
    }
}
