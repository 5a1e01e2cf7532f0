using System;
using System.Reactive;
using System.Reactive.Disposables;
using MaterialDesignThemes.Wpf;
using ReactiveUI;
using SelbeVio.Dashboard.Resources.Services;
using SelbeVio.Upgrade;

namespace SelbeVio.Dashboard.Upgrade.ViewModels
{
    /// <summary>
    /// The select-devices dialog: the devices the DFU service lists for the opened firmware file,
    /// each with its upgrade status and a choice. The device at the given path starts chosen when
    /// it matches the file. Upgrade closes the dialog with true, Cancel with false; the choices
    /// are made on UpgradeInfo itself, which the upgrade is then launched with.
    /// </summary>
    public class UpgradeSelectDevicesViewModel : ReactiveObject<bool>, IDialogHostSession, IDisposable
    {
        private readonly CompositeDisposable disposables = new CompositeDisposable();

        public UpgradeSelectDevicesViewModel(ISelbeVioDeviceDFU dfu, string devicePath)
        {
            // The list is ready once the constructor returns, so a caller may read it at once.
            UpgradeInfo = dfu.CreateUpgradeInfoAsync(devicePath).GetAwaiter().GetResult();

            Upgrade = ReactiveCommand.Create(() => Session?.Close(true)).DisposeWith(disposables);
            Cancel = ReactiveCommand.Create(() => Session?.Close(false)).DisposeWith(disposables);
        }

        public UpgradeInfo UpgradeInfo { get; private set; }

        public DialogSession Session { get; set; }

        public ReactiveCommand<Unit, Unit> Upgrade { get; private set; }

        public ReactiveCommand<Unit, Unit> Cancel { get; private set; }

        public void Dispose() => disposables.Dispose();
    }
}
