using System.Windows;

namespace SelbeVio.Dashboard.Resources.Views
{
    /// <summary>
    /// Window of the crash report; its DataContext is the CrashReportViewModel.
    /// </summary>
    public partial class CrashReportView : Window
    {
        public CrashReportView()
        {
            InitializeComponent();

            sendReportButton.Content = Translations.SendReport;
            closeWindowButton.Content = Translations.Close;
            closeApplicationButton.Content = Translations.Close;
        }
    }
}
