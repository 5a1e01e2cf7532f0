// Stand-in for the MaterialDesignThemes library: only the members this program uses.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using MaterialDesignColors;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// Sets the palette brushes in the application's resources: "PrimaryHueMidBrush" (primary
    /// colour), "SecondaryAccentBrush" (accent colour), and for light or dark
    /// "MaterialDesignPaper" (background) and "MaterialDesignBody" (foreground). Views that use
    /// them as DynamicResource follow each change.
    /// </summary>
    public class PaletteHelper
    {
        public void SetLightDark(bool isDark)
        {
            var resources = GetResources();
            resources["MaterialDesignPaper"] = new SolidColorBrush(isDark ? Color.FromRgb(0x30, 0x30, 0x30) : Color.FromRgb(0xFA, 0xFA, 0xFA));
            resources["MaterialDesignBody"] = new SolidColorBrush(isDark ? Color.FromRgb(0xFF, 0xFF, 0xFF) : Color.FromArgb(0xDD, 0, 0, 0));
        }

        /// <summary>Uses the primary hue of the swatch with this name (see SwatchesProvider).</summary>
        public void ReplacePrimaryColor(string name)
        {
            var swatch = FindSwatch(name);
            GetResources()["PrimaryHueMidBrush"] = new SolidColorBrush(swatch.PrimaryHue);
        }

        /// <summary>Uses the accent hue of the swatch with this name; the swatch must be accented.</summary>
        public void ReplaceAccentColor(string name)
        {
            var swatch = FindSwatch(name);
            if (!swatch.IsAccented)
            {
                throw new ArgumentException($"Swatch '{name}' has no accent hue.", nameof(name));
            }

            GetResources()["SecondaryAccentBrush"] = new SolidColorBrush(swatch.AccentHue.Value);
        }

        private static Swatch FindSwatch(string name)
        {
            return new SwatchesProvider().Swatches.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase))
                   ?? throw new ArgumentException($"No swatch named '{name}'.", nameof(name));
        }

        private static ResourceDictionary GetResources()
        {
            return Application.Current?.Resources
                   ?? throw new InvalidOperationException("There is no application whose resources could take the palette.");
        }
    }
}
