// Stand-in for the WPFLocalizeExtension library: only the members this program uses.
// It uses no WPF type, so the lookups also run where WPF cannot load.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace WPFLocalizeExtension.Engine
{
    /// <summary>
    /// Holds the culture that localized texts are read in and reads them from the resources of
    /// the assemblies named in their keys.
    /// </summary>
    public class LocalizeDictionary
    {
        private static readonly LocalizeDictionary instance = new LocalizeDictionary();

        private readonly ConcurrentDictionary<string, ResourceManager> resourceManagers = new ConcurrentDictionary<string, ResourceManager>();
        private CultureInfo culture = CultureInfo.CurrentUICulture;

        public static LocalizeDictionary Instance => instance;

        /// <summary>The culture of <see cref="Instance"/>.</summary>
        public static CultureInfo CurrentCulture => Instance.Culture;

        /// <summary>The culture texts are read in; it starts as the current UI culture.</summary>
        public CultureInfo Culture
        {
            get => culture;
            set => culture = value ?? throw new ArgumentNullException(nameof(value));
        }

        /// <summary>
        /// Reads the resource named by a key of the form "Assembly:Resource:Key" through the
        /// ResourceManager whose base name is "Assembly.Resource" in the assembly named Assembly.
        /// Returns null when the resource set has no such key.
        /// </summary>
        public object GetLocalizedObject(string key, CultureInfo targetCulture)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            var parts = key.Split(':');
            if (parts.Length != 3 || parts[0].Length == 0 || parts[1].Length == 0 || parts[2].Length == 0)
            {
                throw new ArgumentException($"Key '{key}' is not of the form Assembly:Resource:Key.", nameof(key));
            }

            var manager = resourceManagers.GetOrAdd(parts[0] + ":" + parts[1],
                _ => new ResourceManager(parts[0] + "." + parts[1], Assembly.Load(new AssemblyName(parts[0]))));

            return manager.GetObject(parts[2], targetCulture ?? Culture);
        }
    }
}
