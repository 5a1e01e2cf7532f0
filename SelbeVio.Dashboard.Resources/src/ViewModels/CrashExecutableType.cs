/*
 * Enumerates three processor build targets: AnyCPU, x86 and x64.
 */
namespace SelbeVio.Dashboard.Resources.ViewModels
{
    public enum CrashExecutableType
    {
        AnyCPU,
        x86,
        x64
    }
}
