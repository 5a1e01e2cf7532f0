/*
 * Gathers the device page's child view models (diagnostics, configuration, visualization, home)
 * and the device monitor from the service locator. It also offers commands to turn logging on and
 * to show the most recent error from the log file. The child view models are registered in
 * disposables, so disposing this view model disposes them too, but the monitor is not registered.
 * ShowLastError reads the whole log and walks its lines from the end. It shows the first line
 * carrying the "|Error|" marker in a warning box, or an information box when there is no such line
 * or the file cannot be read.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using SelbeVio.Dashboard.Configuration;
using SelbeVio.Dashboard.Configuration.ViewModels;
using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Core.Models;
using SelbeVio.Dashboard.Core.Settings;
using SelbeVio.Dashboard.Core.ViewModels;
using SelbeVio.Dashboard.Diagnostics.ViewModels;
using SelbeVio.Dashboard.Resources;
using SelbeVio.Dashboard.Resources.Services;
using SelbeVio.Dashboard.Visualization;
using SelbeVio.Dashboard.Visualization.ViewModels;
using Splat;
using WPFLocalizeExtension.Engine;

namespace SelbeVio.Dashboard.ViewModels
{
    public class DeviceSettingsViewModel : SettingsViewModelBase, ISupportsActivation
    {
        /// <summary>
        /// Only use for design mode support
        /// </summary>
        [Obsolete("Only use for design mode support")]
        public DeviceSettingsViewModel() : this(new SelbeVioSettings())
        {
        }

        private ICommonDialogService commonDialog;
        private readonly CompositeDisposable disposables;

        public DeviceSettingsViewModel(SelbeVioSettings settings) : base(settings)
        {
            Activator = new ViewModelActivator();
            disposables = new CompositeDisposable();
            this.Name = LocalizationProviderHelper.GetLocalizedValue<string>("DeviceOptions");
            Icon = MaterialDesignThemes.Wpf.PackIconKind.Monitor;
            // The field is still null at this point, so the dialog service always comes from the
            // locator.
            commonDialog = commonDialog ?? Locator.Current.GetService<ICommonDialogService>();
            Diagnostics = Locator.Current.GetService<DiagnosticsViewModel>().DisposeWith(disposables);
            Configuration = Locator.Current.GetService<ConfigurationViewModel>().DisposeWith(disposables);
            Visualization = Locator.Current.GetService<VisualizationViewModel>().DisposeWith(disposables);
            Monitor = Locator.Current.GetService<IReactiveDeviceMonitor>();
            Home= Locator.Current.GetService<HomeViewModel>().DisposeWith(disposables);
            // Sets Monitor.LogOn to true whatever value is passed in.
            EnableLogging = ReactiveCommand.Create<bool>(x =>
            {
                Monitor.LogOn = true;
            }).DisposeWith(disposables);

            ShowLastError = ReactiveCommand.CreateFromTask(async () =>
            {
                // The log is read on a thread-pool thread, and the command awaits that work
                // instead of blocking the caller.
                await Task.Run(() =>
                {
                    ShowLastErrorCommand();
                });
            }).DisposeWith(disposables);

            this.WhenActivated(localDisposable =>
            {
                Disposable.Create(() => { }).DisposeWith(localDisposable);
            });
        }

        private void ShowLastErrorCommand()
        {
            try
            {
                using (var reader = new StreamReader(AppInfo.LogFilePath))
                {
                    var text = reader.ReadToEnd();
                    // One scan of the whole text decides between showing an error and showing the
                    // NoError message, before any splitting is done.
                    if (text.Contains("|Error|"))
                    {
                        // Splitting on "\n" alone leaves any "\r" at the end of each line.
                        var temp = text.Split(new string[] { "\n" }, StringSplitOptions.None);

                        // The index temp.Length - i runs from the last line down to the first, so
                        // the newest error wins. With 3 lines it checks indices 2, 1, then 0.
                        for (int i = 1; i <= temp.Length; i++)
                        {
                            if (temp[temp.Length - i].Contains("|Error|"))
                            {
                                // The line is cut at each marker. The part before the first marker
                                // and the part after it are shown on separate lines, so
                                // "A|Error|B" becomes "A" and "B".
                                var text1 = temp[temp.Length - i].Split(new string[] { "|Error|" }, StringSplitOptions.None);
                                commonDialog.ShowMessageBoxAsync(text1[0] + "\n" + text1[1], WpfMessageBoxButton.OK, WpfMessageBoxImage.Warning);
                                break;
                            }
                        }
                    }
                    else
                    {
                        commonDialog.ShowMessageBoxAsync(Translations.NoError, WpfMessageBoxButton.OK, WpfMessageBoxImage.Information);
                    }
                }
            }
            catch
            {
                // Any exception from opening, reading or showing ends up here, and the NoLogFile
                // message is shown.
                commonDialog.ShowMessageBoxAsync(Translations.NoLogFile, WpfMessageBoxButton.OK, WpfMessageBoxImage.Information);
            }
        }

        public override bool ShowItem => true;
        public DiagnosticsViewModel Diagnostics { get; private set; }
        public ConfigurationViewModel Configuration { get; private set; }
        public VisualizationViewModel Visualization { get; private set; }
        public IReactiveDeviceMonitor Monitor { get; private set; }
        public HomeViewModel Home { get; private set; }
        public ViewModelActivator Activator { get; }

        public ReactiveCommand<bool, Unit> EnableLogging { get; private set; }
        public ReactiveCommand<Unit, Unit> ShowLastError { get; private set; }

        protected override void Dispose(bool disposing)
        {
            disposables.Dispose();
            base.Dispose(disposing);
        }
    }
}
