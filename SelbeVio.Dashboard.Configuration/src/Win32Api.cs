// CalibrateStylusViewModel and TestFeatureReportViewModel import this namespace but call none of
// its members, so it holds no declarations.
namespace SelbeVio.Win32Api
{
}
