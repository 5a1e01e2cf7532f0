using System.Windows;

namespace SelbeVio.Dashboard.Views
{
    /// <summary>
    /// The splash window; SplashScreenService shows it with a SplashViewModel as DataContext.
    /// </summary>
    public partial class SplashView : Window
    {
        public SplashView()
        {
            InitializeComponent();
        }
    }
}
