// Stand-in for the MaterialDesignColors library: only the members this program uses.
using System.Collections.Generic;
using System.Windows.Media;

namespace MaterialDesignColors
{
    /// <summary>
    /// The swatches of the Material Design colour palette, in palette order: the sixteen accented
    /// colours, then brown, grey and blue grey, which have no accent.
    /// </summary>
    public class SwatchesProvider
    {
        public SwatchesProvider()
        {
            Swatches = new List<Swatch>
            {
                Create("red", "#F44336", "#FF5252"),
                Create("pink", "#E91E63", "#FF4081"),
                Create("purple", "#9C27B0", "#E040FB"),
                Create("deeppurple", "#673AB7", "#7C4DFF"),
                Create("indigo", "#3F51B5", "#536DFE"),
                Create("blue", "#2196F3", "#448AFF"),
                Create("lightblue", "#03A9F4", "#40C4FF"),
                Create("cyan", "#00BCD4", "#18FFFF"),
                Create("teal", "#009688", "#64FFDA"),
                Create("green", "#4CAF50", "#69F0AE"),
                Create("lightgreen", "#8BC34A", "#B2FF59"),
                Create("lime", "#CDDC39", "#EEFF41"),
                Create("yellow", "#FFEB3B", "#FFFF00"),
                Create("amber", "#FFC107", "#FFD740"),
                Create("orange", "#FF9800", "#FFAB40"),
                Create("deeporange", "#FF5722", "#FF6E40"),
                Create("brown", "#795548", null),
                Create("grey", "#9E9E9E", null),
                Create("bluegrey", "#607D8B", null),
            };
        }

        public IEnumerable<Swatch> Swatches { get; }

        private static Swatch Create(string name, string primary, string accent)
        {
            var primaryHue = (Color)ColorConverter.ConvertFromString(primary);
            Color? accentHue = accent == null ? (Color?)null : (Color)ColorConverter.ConvertFromString(accent);
            return new Swatch(name, primaryHue, accentHue);
        }
    }
}
