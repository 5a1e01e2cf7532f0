using System;
using System.Windows;
using SelbeVio.Dashboard.Services;
using SelbeVio.Dashboard.ViewModels;
using SelbeVio.Dashboard.Views;
using Splat;

namespace SelbeVio.Dashboard
{
    /// <summary>
    /// The program's start: the splash while Bootstrapper registers the services and view models
    /// (with the command-line arguments), then the shell. Bootstrapper's OnExit ends the run.
    /// </summary>
    public partial class App : Application
    {
        private Bootstrapper bootstrapper;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // WPF view activation and the dispatcher scheduler, before any view model is built.
            ReactiveUI.Wpf.Registrations.Register();

            SplashScreenService.Show();

            // With the program path first, as CommandLineSettings.ParseArguments reads them
            // (StartupEventArgs.Args leaves it out).
            bootstrapper = new Bootstrapper(Environment.GetCommandLineArgs());
            bootstrapper.Register();
            bootstrapper.OnStartup();

            var shell = new ShellView { ViewModel = Locator.Current.GetService<ShellViewModel>() };
            MainWindow = shell;
            shell.Show();

            SplashScreenService.Close();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            bootstrapper?.OnExit();
            base.OnExit(e);
        }
    }
}
