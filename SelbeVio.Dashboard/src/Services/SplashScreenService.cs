using SelbeVio.Dashboard.Resources.Helpers;
using SelbeVio.Dashboard.ViewModels;
using SelbeVio.Dashboard.Views;

namespace SelbeVio.Dashboard.Services
{
    /// <summary>
    /// The splash window shown while the program starts: App shows it, the start-up steps put
    /// their progress text on it, and it is closed once the shell is up (or an error report opens).
    /// </summary>
    public static class SplashScreenService
    {
        private static SplashView splashView;
        private static readonly SplashViewModel splashViewModel = new SplashViewModel();

        public static void Show()
        {
            UIThreadHelper.Run(() =>
            {
                if (splashView == null)
                {
                    splashView = new SplashView { DataContext = splashViewModel };
                    splashView.Show();
                }
            });
        }

        /// <summary>
        /// Shows the text on the splash; does nothing to a splash that is not open.
        /// </summary>
        public static void ShowText(string text)
        {
            UIThreadHelper.Run(() =>
            {
                splashViewModel.Message = text;
            });
        }

        public static void Close()
        {
            UIThreadHelper.Run(() =>
            {
                splashView?.Close();
                splashView = null;
            });
        }
    }
}
