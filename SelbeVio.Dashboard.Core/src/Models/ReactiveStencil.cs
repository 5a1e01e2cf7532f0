using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ReactiveUI;
using SelbeVio.Dashboard.Resources;

namespace SelbeVio.Dashboard.Core.Models
{
    /// <summary>
    /// A stencil: a template file from the Stencils folder beside the program, named by its file
    /// name without extension.
    /// </summary>
    public class ReactiveStencil : ReactiveObject
    {
        public static readonly string StencilFolder = System.IO.Path.Combine(AppInfo.ApplicationDirectoryPath, "Stencils");

        public ReactiveStencil(string path)
        {
            Path = path;
            Name = System.IO.Path.GetFileNameWithoutExtension(path);
        }

        public string Name { get; }

        public string Path { get; }

        /// <summary>
        /// Lists the stencils in the Stencils folder, ordered by name; none when the folder is missing.
        /// </summary>
        public static IEnumerator<ReactiveStencil> Scan()
        {
            if (!Directory.Exists(StencilFolder))
                return Enumerable.Empty<ReactiveStencil>().GetEnumerator();

            return Directory.EnumerateFiles(StencilFolder)
                .OrderBy(f => f, StringComparer.OrdinalIgnoreCase)
                .Select(f => new ReactiveStencil(f))
                .GetEnumerator();
        }

        /// <summary>
        /// The stencil with the given name (case ignored), or null.
        /// </summary>
        public static ReactiveStencil Find(string name)
        {
            var e = Scan();
            while (e.MoveNext())
            {
                if (string.Equals(e.Current.Name, name, StringComparison.OrdinalIgnoreCase))
                    return e.Current;
            }
            return null;
        }
    }
}
