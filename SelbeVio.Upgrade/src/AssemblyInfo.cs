using System.Runtime.CompilerServices;

// 001 (assembly SelbeVio) builds on this part's internal helpers, e.g. SafeHandleExtensions.
[assembly: InternalsVisibleTo("SelbeVio")]
