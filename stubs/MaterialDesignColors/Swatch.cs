// Stand-in for the MaterialDesignColors library: only the members this program uses.
using System.Windows.Media;

namespace MaterialDesignColors
{
    /// <summary>
    /// One named colour of the palette: its primary hue and, for accented swatches, its accent
    /// hue.
    /// </summary>
    public class Swatch
    {
        public Swatch(string name, Color primaryHue, Color? accentHue)
        {
            Name = name;
            PrimaryHue = primaryHue;
            AccentHue = accentHue;
        }

        public string Name { get; }

        public Color PrimaryHue { get; }

        public Color? AccentHue { get; }

        public bool IsAccented => AccentHue.HasValue;

        public override string ToString() => Name;
    }
}
