using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("SelbeVio.Tests")]
