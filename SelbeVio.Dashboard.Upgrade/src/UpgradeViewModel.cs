/*
 * Drives the firmware-upgrade screen of the dashboard: it lets the user load a DFU upgrade file,
 * launch an upgrade on the selected device, and mirror the DFU library's progress, errors and
 * completion into bindable properties. The DFU object's progress, error and completion streams
 * feed handlers that update properties on the UI thread, while the device selection and the device
 * monitor feed the device and support properties. The selection is locked from the start of an
 * upgrade until the completion or error handler unlocks it, so a device change in the middle of an
 * upgrade does not alter the shown device. CommandLineUpdate runs the same upgrade without dialogs
 * and polls a shared in-process flag, which only those two handlers clear.
 */
using MaterialDesignThemes.Wpf;
using ReactiveUI;
using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Diagnostics.ViewModels;
using SelbeVio.Dashboard.Resources.Helpers;
using SelbeVio.Dashboard.Resources.Services;
using SelbeVio.Dashboard.Upgrade.Services;
using SelbeVio.Dashboard.Upgrade.Views;
using SelbeVio.Services;
using SelbeVio.Upgrade;
using Splat;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;

namespace SelbeVio.Dashboard.Upgrade.ViewModels
{
  /// <summary>
  /// The view model owns every subscription and command it creates through one CompositeDisposable,
  /// so a single Dispose call tears down all of them.
  /// </summary>
  public class UpgradeViewModel
    : ReactiveObject,
      IEnableLogger,
      IDisposable
  {
    public string DisplayName { get; private set; }
    public PackIcon Icon { get; private set; }

    /// <summary>
    /// Kept internal rather than private so other code in the same assembly can reach the service
    /// and selection this view model was built with.
    /// </summary>
    internal readonly ISelbeVioService selbeVioService;
    internal readonly ISelbeVioSelection selbeVioSelection;

    private readonly ICommonDialogService commonDialog;
    private readonly IUpgradeSelectDevicesService upgradeSelectDevicesService;

    /// <summary>
    /// This and the settings below are resolved from the Splat locator in the constructor, not
    /// injected, and decide whether an error opens a message box and how command-line progress is
    /// printed.
    /// </summary>
    private CommandLineService commandLineService { get; }

    private CommandLineSettings commandLineOptions { get; }

    /// <summary>
    /// The DFU engine that does the actual file parsing and upgrade; the constructor configures it
    /// and subscribes to all of its observables.
    /// </summary>
    private ISelbeVioDeviceDFU selbeVioDeviceDfu;

    // Disable open dialog while select device is open
    BehaviorSubject<bool> isSelectDialogOpen;

    /// <summary>
    /// Enabled only while the device-selection dialog is closed and the DFU engine reports it can
    /// open a file.
    /// </summary>
    public ReactiveCommand<Unit, Unit> OpenUpgradeFile { get; protected set; }
    /// <summary>
    /// Enabled only while the device-selection dialog is closed and the DFU engine reports it can
    /// launch an upgrade.
    /// </summary>
    public ReactiveCommand<Unit, Unit> UpgradeDevice { get; protected set; }

    readonly CompositeDisposable disposables = new CompositeDisposable();

    /// <summary>
    /// Updated by OnDeviceSelected while the selection is unlocked, and handed to the
    /// device-selection dialog as the starting device.
    /// </summary>
    private string devicePath = string.Empty;

    public string DevicePath
    {
      get { return devicePath; }
      set { this.RaiseAndSetIfChanged(ref devicePath, value); }
    }
    private string deviceName = string.Empty;

    public string DeviceName
    {
      get { return deviceName; }
      set { this.RaiseAndSetIfChanged(ref deviceName, value); }
    }

    private DeviceMode deviceMode = DeviceMode.None;

    public DeviceMode DeviceMode
    {
      get { return deviceMode; }
      set { this.RaiseAndSetIfChanged(ref deviceMode, value); }
    }

    private string targetName = string.Empty;

    public string TargetName
    {
      get { return targetName; }
      set { this.RaiseAndSetIfChanged(ref targetName, value); }
    }

    private string targetVersion = string.Empty;

    public string TargetVersion
    {
      get { return targetVersion; }
      set { this.RaiseAndSetIfChanged(ref targetVersion, value); }
    }

    private string targetFilename = string.Empty;

    public string TargetFilename
    {
      get { return targetFilename; }
      set { this.RaiseAndSetIfChanged(ref targetFilename, value); }
    }

    /// <summary>
    /// Called before each new file is opened, so a failed open leaves no name, version or path from
    /// the previous file on screen.
    /// </summary>
    void ClearTarget()
    {
      TargetName = string.Empty;
      TargetVersion = string.Empty;
      TargetFilename = string.Empty;
    }

    /// <summary>
    /// Mirrors the Successful flag of the last open attempt; ErrorDFUFile holds its error text,
    /// which is copied even when the open succeeds.
    /// </summary>
    private bool validDFUFile;

    private string errorDFUFile = string.Empty;

    public bool ValidDFUFile
    {
      get { return validDFUFile; }
      set { this.RaiseAndSetIfChanged(ref validDFUFile, value); }
    }
    public string ErrorDFUFile
    {
      get { return errorDFUFile; }
      set { this.RaiseAndSetIfChanged(ref errorDFUFile, value); }
    }

    /// <summary>
    /// The DFU engine's version stream only fills this while its Number is 0; ClearProgress and
    /// OnUpgradeComplete replace it with a new default instance, and the monitor's stream
    /// overwrites it at any time.
    /// </summary>
    private SelbeVioVersion dfuVersion;

    public SelbeVioVersion DfuVersion
    {
      get { return dfuVersion; }
      set { this.RaiseAndSetIfChanged(ref dfuVersion, value); }
    }

    private bool upgradeSupported;

    public bool UpgradeSupported
    {
      get { return upgradeSupported; }
      set { this.RaiseAndSetIfChanged(ref upgradeSupported, value); }
    }

    /// <summary>
    /// Assigned to the DFU engine's Text property so every status and error string the engine
    /// reports is looked up as a localized resource; each member maps to one DfuText_ key, and they
    /// are virtual so a subclass can override single messages.
    /// </summary>
    public class SelbeVioTranslatedDFUText : ISelbeVioTextDFU
    {
      /// <summary>
      /// An empty or null device name picks the variant-1 text that takes only the slave number;
      /// otherwise the variant-2 text takes both, e.g. slave 2 and device "X" are formatted into
      /// DfuText_UpgradeSlaveForDevice2.
      /// </summary>
      public virtual string UpgradeSlaveForDevice(short slave, string device)
      {
        return string.IsNullOrEmpty(device) ?
          LocalizationProviderHelper.GetFormattedText("DfuText_UpgradeSlaveForDevice1", slave) :
          LocalizationProviderHelper.GetFormattedText("DfuText_UpgradeSlaveForDevice2", slave, device);
      }

      /// <summary>
      /// Same choice as for slaves: with no device name the plain unformatted text is used,
      /// otherwise the device name is formatted in.
      /// </summary>
      public virtual string UpgradeMasterForDevice(string device)
      {
        return string.IsNullOrEmpty(device) ?
          LocalizationProviderHelper.GetText("DfuText_UpgradeMasterForDevice1") :
          LocalizationProviderHelper.GetFormattedText("DfuText_UpgradeMasterForDevice2", device);
      }

      public virtual string UpgradeSuccess()
      {
        return LocalizationProviderHelper.GetText("DfuText_UpgradeSuccess");
      }

      public virtual string UpgradeNoDevices()
      {
        return LocalizationProviderHelper.GetText("DfuText_UpgradeNoDevices");
      }

      public virtual string SendAppDetachOperation()
      {
        return LocalizationProviderHelper.GetText("DfuText_SendAppDetachOperation");
      }

      public virtual string SendAppDetachFailed()
      {
        return LocalizationProviderHelper.GetText("DfuText_SendAppDetachFailed");
      }

      public virtual string DetachWaitForNotifyRemovedOperation()
      {
        return LocalizationProviderHelper.GetText("DfuText_DetachWaitForNotifyRemovedOperation");
      }

      public virtual string DetachWaitForNotifyRemovedTimeout()
      {
        return LocalizationProviderHelper.GetText("DfuText_DetachWaitForNotifyRemovedTimeout");
      }

      public virtual string DetachWaitForNotifyAttachedOperation()
      {
        return LocalizationProviderHelper.GetText("DfuText_DetachWaitForNotifyAttachedOperation");
      }

      public virtual string DetachWaitForNotifyAttachedTimeout()
      {
        return LocalizationProviderHelper.GetText("DfuText_DetachWaitForNotifyAttachedTimeout");
      }

      /// <summary>
      /// The block counter and total are passed as format arguments, e.g. current 3 of total 10
      /// gives the resource text filled with 3 and 10; the other block methods below work the same
      /// way.
      /// </summary>
      public virtual string EraseBlockOperation(int current, int total)
      {
        return LocalizationProviderHelper.GetFormattedText("DfuText_EraseBlockOperation", current, total);
      }

      /// <summary>
      /// The Failed texts for each stage are separate keys from the Operation texts, so
      /// translations can word progress and failure differently.
      /// </summary>
      public virtual string ErasePreparationFailed()
      {
        return LocalizationProviderHelper.GetText("DfuText_ErasePreparationFailed");
      }

      public virtual string EraseBlockFailed(int current, int total)
      {
        return LocalizationProviderHelper.GetFormattedText("DfuText_EraseBlockFailed", current, total);
      }

      public virtual string EraseComplete()
      {
        return LocalizationProviderHelper.GetText("DfuText_EraseComplete");
      }

      public virtual string DnloadBlockOperation(int current, int total)
      {
        return LocalizationProviderHelper.GetFormattedText("DfuText_DnloadBlockOperation", current, total);
      }

      public virtual string DnloadPreparationFailed()
      {
        return LocalizationProviderHelper.GetText("DfuText_DnloadPreparationFailed");
      }

      public virtual string DnloadBlockFailed(int current, int total)
      {
        return LocalizationProviderHelper.GetFormattedText("DfuText_DnloadBlockFailed", current, total);
      }

      public virtual string DnloadComplete()
      {
        return LocalizationProviderHelper.GetText("DfuText_DnloadComplete");
      }

      public virtual string UploadBlockOperation(int current, int total)
      {
        return LocalizationProviderHelper.GetFormattedText("DfuText_UploadBlockOperation", current, total);
      }

      public virtual string UploadPreparationFailed()
      {
        return LocalizationProviderHelper.GetText("DfuText_UploadPreparationFailed");
      }

      public virtual string UploadBlockFailed(int current, int total)
      {
        return LocalizationProviderHelper.GetFormattedText("DfuText_UploadBlockFailed", current, total);
      }

      public virtual string UploadComplete()
      {
        return LocalizationProviderHelper.GetText("DfuText_UploadComplete");
      }

      public virtual string LeaveDfuModeOperation()
      {
        return LocalizationProviderHelper.GetText("DfuText_LeaveDfuModeOperation");
      }

      public virtual string LeaveDfuModeFailed()
      {
        return LocalizationProviderHelper.GetText("DfuText_LeaveDfuModeFailed");
      }

      /// <summary>
      /// The Return texts mirror the Detach texts above for the wait on the way back out of DFU
      /// mode.
      /// </summary>
      public virtual string ReturnWaitForNotifyRemovedOperation()
      {
        return LocalizationProviderHelper.GetText("DfuText_ReturnWaitForNotifyRemovedOperation");
      }

      public virtual string ReturnWaitForNotifyRemovedTimeout()
      {
        return LocalizationProviderHelper.GetText("DfuText_ReturnWaitForNotifyRemovedTimeout");
      }

      public virtual string ReturnWaitForNotifyAttachedOperation()
      {
        return LocalizationProviderHelper.GetText("DfuText_ReturnWaitForNotifyAttachedOperation");
      }

      public virtual string ReturnWaitForNotifyAttachedTimeout()
      {
        return LocalizationProviderHelper.GetText("DfuText_ReturnWaitForNotifyAttachedTimeout");
      }

      public virtual string EnsureIdleModeOperation()
      {
        return LocalizationProviderHelper.GetText("DfuText_EnsureIdleModeOperation");
      }

      public virtual string EnsureIdleModeFailed()
      {
        return LocalizationProviderHelper.GetText("DfuText_EnsureIdleModeFailed");
      }

      public virtual string VerifyUpgradeOperation()
      {
        return LocalizationProviderHelper.GetText("DfuText_VerifyUpgradeOperation");
      }

      public virtual string VerifyUpgradeFailed()
      {
        return LocalizationProviderHelper.GetText("DfuText_VerifyUpgradeFailed");
      }

      public virtual string VerifyFinalizeOperation()
      {
        return LocalizationProviderHelper.GetText("DfuText_VerifyFinalizeOperation");
      }

      public virtual string VerifyFinalizeFailed()
      {
        return LocalizationProviderHelper.GetText("DfuText_VerifyFinalizeFailed");
      }

      public virtual string OpenConnectionToDeviceOperation()
      {
        return LocalizationProviderHelper.GetText("DfuText_OpenConnectionToDeviceOperation");
      }

      public virtual string OpenConnectionToDeviceFailed()
      {
        return LocalizationProviderHelper.GetText("DfuText_OpenConnectionToDeviceFailed");
      }

      public virtual string CloseConnectionToDeviceOperation()
      {
        return LocalizationProviderHelper.GetText("DfuText_CloseConnectionToDeviceOperation");

      }

      public virtual string CloseConnectionToDeviceFailed()
      {
        return LocalizationProviderHelper.GetText("DfuText_CloseConnectionToDeviceFailed");
      }

      public virtual string CreateMappingFromDeviceOperation()
      {
        return LocalizationProviderHelper.GetText("DfuText_CreateMappingFromDeviceOperation");
      }

      public virtual string CreateMappingFromDeviceFailed()
      {
        return LocalizationProviderHelper.GetText("DfuText_CreateMappingFromDeviceFailed");
      }

      public virtual string CheckForDfuDeviceOperation() {
        return LocalizationProviderHelper.GetText("DfuText_CheckForDfuDeviceOperation");
      }

      public virtual string CheckForDfuDeviceFailed() {
        return LocalizationProviderHelper.GetText("DfuText_CheckForDfuDeviceFailed");
      }

      public virtual string SearchForAppDeviceOperation() {
        return LocalizationProviderHelper.GetText("DfuText_SearchForAppDeviceOperation");
      }

      public virtual string SearchForAppDeviceFailed() {
        return LocalizationProviderHelper.GetText("DfuText_SearchForAppDeviceFailed");
      }

      public virtual string CheckForAppDeviceOperation()
      {
        return LocalizationProviderHelper.GetText("DfuText_CheckForAppDeviceOperation");
      }

      public virtual string CheckForAppDeviceFailed()
      {
        return LocalizationProviderHelper.GetText("DfuText_CheckForAppDeviceFailed");
      }

      public virtual string GetDFUDeviceNameOperation()
      {
        return LocalizationProviderHelper.GetText("DfuText_GetDFUDeviceNameOperation");
      }

      public virtual string GetDFUDeviceNameFailed()
      {
        return LocalizationProviderHelper.GetText("DfuText_GetDFUDeviceNameFailed");
      }

      public virtual string GetDFUSlaveInfoOperation()
      {
        return LocalizationProviderHelper.GetText("DfuText_GetDFUSlaveInfoOperation");
      }

      public virtual string GetDFUSlaveInfoFailed()
      {
        return LocalizationProviderHelper.GetText("DfuText_GetDFUSlaveInfoFailed");
      }

      public virtual string SetSlavesNumOperation()
      {
        return LocalizationProviderHelper.GetText("DfuText_SetSlavesNumOperation");
      }

      public virtual string SetSlavesNumFailed()
      {
        return LocalizationProviderHelper.GetText("DfuText_SetSlavesNumFailed");
      }

      public virtual string FinalizeDFUUpgradeOperation()
      {
        return LocalizationProviderHelper.GetText("DfuText_FinalizeDFUUpgradeOperation");
      }

      public virtual string FinalizeDFUUpgradeFailed()
      {
        return LocalizationProviderHelper.GetText("DfuText_FinalizeDFUUpgradeFailed");
      }

      public virtual string GetDFUDescriptorOperation()
      {
        return LocalizationProviderHelper.GetText("DfuText_GetDFUDescriptorOperation");
      }

      public virtual string GetDFUDescriptorFailed()
      {
        return LocalizationProviderHelper.GetText("DfuText_GetDFUDescriptorFailed");
      }

      public virtual string SelectSlaveOperation()
      {
        return LocalizationProviderHelper.GetText("DfuText_SelectSlaveOperation");
      }

      public virtual string SelectSlaveFailed()
      {
        return LocalizationProviderHelper.GetText("DfuText_SelectSlaveFailed");
      }

      public virtual string SetDFUModeSlaveOperation()
      {
        return LocalizationProviderHelper.GetText("DfuText_SetDFUModeSlaveOperation");
      }

      public virtual string SetDFUModeSlaveFailed()
      {
        return LocalizationProviderHelper.GetText("DfuText_SetDFUModeSlaveFailed");
      }

      public virtual string SetDFUModeMasterOperation()
      {
        return LocalizationProviderHelper.GetText("DfuText_SetDFUModeMasterOperation");
      }

      public virtual string SetDFUModeMasterFailed()
      {
        return LocalizationProviderHelper.GetText("DfuText_SetDFUModeMasterFailed");
      }

      public virtual string PrepareEraseImageOperation()
      {
        return LocalizationProviderHelper.GetText("DfuText_PrepareEraseImageOperation");
      }

      public virtual string PrepareEraseImageFailed()
      {
        return LocalizationProviderHelper.GetText("DfuText_PrepareEraseImageFailed");
      }

      public virtual string PrepareDnloadImageOperation()
      {
        return LocalizationProviderHelper.GetText("DfuText_PrepareDnloadImageOperation");
      }

      public virtual string PrepareDnloadImageFailed()
      {
        return LocalizationProviderHelper.GetText("DfuText_PrepareDnloadImageFailed");
      }

      public virtual string PrepareUploadImageOperation()
      {
        return LocalizationProviderHelper.GetText("DfuText_PrepareUploadImageOperation");
      }

      public virtual string PrepareUploadImageFailed()
      {
        return LocalizationProviderHelper.GetText("DfuText_PrepareUploadImageFailed");
      }

      public virtual string SelectAlternateConfigurationOperation()
      {
        return LocalizationProviderHelper.GetText("DfuText_SelectAlternateConfigurationOperation");
      }

      public virtual string SelectAlternateConfigurationFailed()
      {
        return LocalizationProviderHelper.GetText("DfuText_SelectAlternateConfigurationFailed");
      }

      public virtual string UninstallAndRescanOperation()
      {
        return LocalizationProviderHelper.GetText("DfuText_UninstallAndRescanOperation");
      }

      public virtual string UninstallAndRescanFailed()
      {
        return LocalizationProviderHelper.GetText("DfuText_UninstallAndRescanFailed");
      }
    }

    /// <summary>
    /// The three percentages and two activity strings are copied one-to-one from each
    /// UpgradeProgress report; batch covers all devices, device covers the current one and step the
    /// current operation.
    /// </summary>
    private double batchPercentage;
    public double BatchPercentage
    {
      get { return batchPercentage; }
      set { this.RaiseAndSetIfChanged(ref batchPercentage, value); }
    }

    private double devicePercentage;

    public double DevicePercentage
    {
      get { return devicePercentage; }
      set { this.RaiseAndSetIfChanged(ref devicePercentage, value); }
    }
    private string deviceActivity = string.Empty;
    public string DeviceActivity
    {
      get { return deviceActivity; }
      set { this.RaiseAndSetIfChanged(ref deviceActivity, value); }
    }

    private double stepPercentage;

    public double StepPercentage
    {
      get { return stepPercentage; }
      set { this.RaiseAndSetIfChanged(ref stepPercentage, value); }
    }
    private string stepActivity = string.Empty;
    public string StepActivity
    {
      get { return stepActivity; }
      set { this.RaiseAndSetIfChanged(ref stepActivity, value); }
    }

    /// <summary>
    /// Runs on the UI scheduler because the constructor subscribes through ObserveOn, so the
    /// property-change notifications reach bindings on the correct thread.
    /// </summary>
    private void OnUpgradeProgress(UpgradeProgress p)
    {
      BatchPercentage = p.BatchPercentage;
      DevicePercentage = p.DevicePercentage;
      DeviceActivity = p.DeviceActivity;
      StepPercentage = p.StepPercentage;
      StepActivity = p.StepActivity;
    }

    /// <summary>
    /// Besides zeroing the progress, this resets DfuVersion so the next value from the DFU engine's
    /// version stream is accepted again.
    /// </summary>
    internal void ClearProgress()
    {
      BatchPercentage = 0;
      DevicePercentage = 0;
      DeviceActivity = string.Empty;
      StepPercentage = 0;
      StepActivity = string.Empty;

      DfuVersion = new SelbeVioVersion();
    }

    /// <summary>
    /// Error detail fields filled from UpgradeError; DeviceError starts at UnknownError, the same
    /// value ClearError restores.
    /// </summary>
    private UpgradeOperation upgradeOperation = UpgradeOperation.None;
    private UpgradeState upgradeState = UpgradeState.None;
    private UpgradeRequest mainRequest = UpgradeRequest.None;
    private UpgradeRequest subRequest = UpgradeRequest.None;
    private DeviceError deviceError = DeviceError.UnknownError;
    public UpgradeOperation UpgradeOperation
    {
      get { return upgradeOperation; }
      set { this.RaiseAndSetIfChanged(ref upgradeOperation, value); }
    }
    public UpgradeState UpgradeState
    {
      get { return upgradeState; }
      set { this.RaiseAndSetIfChanged(ref upgradeState, value); }
    }
    public UpgradeRequest MainRequest
    {
      get { return mainRequest; }
      set { this.RaiseAndSetIfChanged(ref mainRequest, value); }
    }
    public UpgradeRequest SubRequest
    {
      get { return subRequest; }
      set { this.RaiseAndSetIfChanged(ref subRequest, value); }
    }
    public DeviceError DeviceError
    {
      get { return deviceError; }
      set { this.RaiseAndSetIfChanged(ref deviceError, value); }
    }

    /// <summary>
    /// The device monitor from the locator; its Device and DfuVersion values are watched in the
    /// constructor.
    /// </summary>
    public IReactiveDeviceMonitor Monitor { get; }
    /// <summary>
    /// Raised by CommandLineUpdate after launching and cleared by OnUpgradeComplete or
    /// OnUpgradeError; the command-line polling loop runs until it turns false.
    /// </summary>
    private bool upgradeInProcess;
    /// <summary>
    /// Outcome text for the command-line caller, written by the completion and error handlers and
    /// by the early exits of CommandLineUpdate.
    /// </summary>
    private string upgradeDoneMessage;

    /// <summary>
    /// Stores the dependencies, configures the DFU engine, then wires all observables; the
    /// subscriptions and commands must exist before the engine starts reporting for their handlers
    /// to see any events.
    /// </summary>
    public UpgradeViewModel(
      ISelbeVioService ss,
      ISelbeVioDeviceDFU dfu,
      ISelbeVioSelection selection,
      ICommonDialogService cd,
      IUpgradeSelectDevicesService uds)
    {
      selbeVioService = ss;
      selbeVioSelection = selection;
      commonDialog = cd;
      upgradeSelectDevicesService = uds;

      selbeVioDeviceDfu = dfu;
      selbeVioDeviceDfu.RunUsbUninstallerAsApp = true;
      // Replaces the engine's message provider with the localized one declared above.
      selbeVioDeviceDfu.Text = new SelbeVioTranslatedDFUText();

      DisplayName = LocalizationProviderHelper.GetLocalizedValue<string>("Upgrade");
      Icon = new PackIcon
      {
        Kind = PackIconKind.Upgrade
      };

      Monitor = Locator.Current.GetService<IReactiveDeviceMonitor>();
      commandLineService = Locator.Current.GetService<CommandLineService>();
      commandLineOptions = Locator.Current.GetService<CommandLineSettings>();

      // The selection stream is not moved to the UI scheduler, unlike the three DFU streams below
      // that update bound properties through ObserveOn.
      selbeVioSelection.CurrentInfoObservable.Subscribe(OnDeviceSelected).DisposeWith(disposables);
      selbeVioDeviceDfu.UpgradeProgressObservable.ObserveOn(RxApp.MainThreadScheduler).Subscribe(OnUpgradeProgress).DisposeWith(disposables);
      selbeVioDeviceDfu.UpgradeErrorObservable.ObserveOn(RxApp.MainThreadScheduler).Subscribe(OnUpgradeError).DisposeWith(disposables);
      selbeVioDeviceDfu.UpgradeCompleteObservable.ObserveOn(RxApp.MainThreadScheduler).Subscribe(OnUpgradeComplete).DisposeWith(disposables);

      // Starts at false so both commands can be enabled straight away; each command pushes true
      // while its dialog is up and false afterwards.
      disposables.Add(isSelectDialogOpen = new BehaviorSubject<bool>(false));
      OpenUpgradeFile = ReactiveCommand.CreateFromTask(async () =>
      {
        string title = LocalizationProviderHelper.GetLocalizedValue<string>("OpenFile");
        string filter = LocalizationProviderHelper.GetLocalizedValue<string>("DFUFiles");

        // A cancelled dialog leaves the current target, progress and validity untouched.
        var resOpenFileDlg = await commonDialog.ShowOpenFileDialogAsync(title, filter);
        if (resOpenFileDlg.Success)
        {
          // Clearing before the open means that even a failed open shows empty target fields and
          // zero progress.
          ClearTarget();
          ClearProgress();

          var resOpenFile = await selbeVioDeviceDfu.OpenUpgradeFileAsync(resOpenFileDlg.FilePath);
          // Validity and error text are set from every attempt; the target fields are only filled
          // when the file parsed successfully.
          ValidDFUFile = resOpenFile.Successful;
          ErrorDFUFile = resOpenFile.ErrorString;
          if (resOpenFile.Successful)
          {
            TargetFilename = resOpenFileDlg.FilePath;
            TargetName = resOpenFile.TargetName;
            TargetVersion = resOpenFile.TargetVersion;
          }
        }
        return Unit.Default;

      }, isSelectDialogOpen.CombineLatest(
        selbeVioDeviceDfu.CanOpenUpgradeFileObservable,
        (dlgOpen, canOpenFile) => { return !dlgOpen && canOpenFile; }).ObserveOn(RxApp.MainThreadScheduler)).DisposeWith(disposables);

      UpgradeDevice = ReactiveCommand.CreateFromTask(async () =>
      {
        // Locking first keeps OnDeviceSelected and the monitor's Device subscription from changing
        // the device properties while the dialog and upgrade run.
        selbeVioSelection.LockSelection = true;
        ClearProgress();

        // Open the UpgradeSelectDevicesDialog
        isSelectDialogOpen.OnNext(true);

        // The dialog is seeded with the currently selected device path; it returns the possibly
        // edited upgrade info.
        var res = await upgradeSelectDevicesService.ShowAsync(selbeVioDeviceDfu, DevicePath);
        // On success the lock stays on, since the completion or error handler is the one that
        // unlocks it when the upgrade ends.
        if (res.Success)
        {
          // Upgrade info might have changed in the UpgradeSelectDevicesViewModel
          await selbeVioDeviceDfu.LaunchUpgradeAsync(res.UpgradeInfo);
        }
        else
        {
          // The user has canceled -> unlock selection
          selbeVioSelection.LockSelection = false;
        }

        //Close the UpgradeSelectDevicesDialog
        isSelectDialogOpen.OnNext(false);

        return Unit.Default;
      }, isSelectDialogOpen.CombineLatest(
         selbeVioDeviceDfu.CanLaunchUpgradeObservable,
         (dlgOpen, canLaunch) => { return !dlgOpen && canLaunch; }).ObserveOn(RxApp.MainThreadScheduler)).DisposeWith(disposables);

      // Accepts a version from the engine only while the stored one has Number 0, so after a reset
      // the first reported version wins and later ones are ignored.
      selbeVioDeviceDfu.DfuVersionObservable.Subscribe(v =>
      {
        if (DfuVersion.Number == 0) {
          DfuVersion = v;
        }
      }).DisposeWith(disposables);

      // The monitor's version is taken unconditionally, overriding whatever the engine stream
      // stored.
      this.WhenAnyValue(v => v.Monitor.DfuVersion)
        .Subscribe(v =>
        {
          DfuVersion = v;
        })
        .DisposeWith(disposables);

      // Recomputes UpgradeSupported when the monitored device changes, but only while the
      // selection is unlocked.
      this.WhenAnyValue(d => d.Monitor.Device)
        .Subscribe(d =>
        {
          // Comparing the nullable result to false means a null selection or a locked one both
          // skip the update.
          if (selbeVioSelection?.LockSelection == false)
          {
            // A missing device also counts as not USB: d null gives a null ConnectionType, which
            // differs from USB, so UpgradeSupported becomes true; only a USB device sets it to
            // false.
            if (d?.ConnectionType != ConnectionType.USB)
            {
              UpgradeSupported = true;
              return;
            }

            UpgradeSupported = false;
          }

        })
        .DisposeWith(disposables);
    }

    /// <summary>
    /// Runs an upgrade for the command line without any dialog: open the file, build the device
    /// list, refuse when no device or a mismatch is found, launch, then poll until a handler ends
    /// the upgrade.
    /// </summary>
    public async Task<CommandLineResult> CommandLineUpdate(string filePath)
    {
      // The whole sequence runs through the UI-thread helper, so the property updates and the view
      // model construction below happen on the UI thread.
      return await UIThreadHelper.RunAsync(async () =>
      {
        try
        {
          // The selection is locked here and only unlocked by the completion or error handlers;
          // the early returns below leave it locked.
          selbeVioSelection.LockSelection = true;

          var resOpenFile = await selbeVioDeviceDfu.OpenUpgradeFileAsync(filePath);
          if (resOpenFile.Failed)
          {
            upgradeDoneMessage = LocalizationProviderHelper.GetLocalizedValue<string>("CommandLine_FirmwareFileCouldNotBeOpened");
            return new CommandLineResult(false, upgradeDoneMessage);
          }

          // The selection view model is created but never shown; it is used only to compute the
          // UpgradeInfo for the current device path.
          var dialog = new UpgradeSelectDevicesViewModel(selbeVioDeviceDfu, DevicePath);

          // Checks to make sure the device has been detected and that the Upgrade Status does not == Mismatch
          bool upgradeMismatch = false;
          int i;
          // Scans the devices and stops at the first one whose status is Mismatch; with devices A
          // (ok) and B (Mismatch), the flag is set at index 1.
          if (dialog.UpgradeInfo.Devices != null && dialog.UpgradeInfo.Devices.Count > 0)
          {
            for (i = 0; i < dialog.UpgradeInfo.Devices.Count; i++)
            {
              if (dialog.UpgradeInfo.Devices[i].UpgradeStatus == UpgradeStatus.Mismatch)
              {
                upgradeMismatch = true;
                break;
              }
            }
          }

          // The no-device check comes before the mismatch check, so an empty or null list reports
          // device-not-detected.
          if (dialog.UpgradeInfo.Devices == null || dialog.UpgradeInfo.Devices.Count < 1)
          {
            upgradeDoneMessage = LocalizationProviderHelper.GetLocalizedValue<string>("UpgradeError")
              + " (" + LocalizationProviderHelper.GetLocalizedValue<string>("CommandLine_UpgradeDeviceNotDetected")
              + ")";
            return new CommandLineResult(false, upgradeDoneMessage);
          }

          if (upgradeMismatch)
          {
            upgradeDoneMessage = LocalizationProviderHelper.GetLocalizedValue<string>("UpgradeError")
                + " (" + LocalizationProviderHelper.GetLocalizedValue<string>("UpgradeStatus_Mismatch") + ")";
            return new CommandLineResult(false, upgradeDoneMessage);
          }

          // The flag is raised only after the launch call returns; the short delay follows before
          // polling starts.
          await selbeVioDeviceDfu.LaunchUpgradeAsync(dialog.UpgradeInfo);
          upgradeInProcess = true;
          await Task.Delay(100);

          // Polling runs on a pool thread and reads the flag and BatchPercentage that the
          // UI-thread handlers write.
          await Task.Run(async () =>
          {
            // Prints every 2000 ms by default, or every 1000 ms with Verbose; with Quiet nothing
            // is printed but the loop still waits.
            int writePercentageAfter = 2000;
            if (commandLineOptions.Verbose)
            {
              writePercentageAfter = 1000;
            }

            // The flag is checked before each delay, so a print can still happen once after a
            // handler clears it during the wait.
            while (upgradeInProcess == true)
            {
              await Task.Delay(writePercentageAfter);

              if (commandLineOptions.Quiet == false)
              {
                commandLineService.WriteToCommandLineAddedNewLine(LocalizationProviderHelper.GetFormattedText("CommandLine_UpgradePercentage_N", BatchPercentage));
              }
            }
          });

          // The message carries the text stored by whichever handler ended the wait, success or
          // error.
          return new CommandLineResult(true, upgradeDoneMessage);
        }
        catch
        {
          // Any exception becomes a false result carrying whatever message was last stored.
          return new CommandLineResult(false, upgradeDoneMessage);
        }

      });
    }

    /// <summary>
    /// Ignored while the selection is locked; a null info clears the path and name and sets the
    /// mode back to None.
    /// </summary>
    private void OnDeviceSelected(SelbeVioDeviceInfo info)
    {
      if (selbeVioSelection?.LockSelection ?? false)
      {
        return;
      }

      if (info != null)
      {
        DevicePath = info.DevicePath;
        DeviceName = info.DeviceName;
        DeviceMode = info.DeviceMode;
        return;
      }

      DevicePath = string.Empty;
      DeviceName = string.Empty;
      DeviceMode = DeviceMode.None;
    }

    /// <summary>
    /// Unlocks the selection and reselects the upgraded device by a case-insensitive path match,
    /// since the device may have come back as a new entry.
    /// </summary>
    private void OnUpgradeComplete(UpgradeComplete i)
    {
      selbeVioSelection.LockSelection = false;

      //Select the new device by its path
      selbeVioSelection.SelectDevice(d => d.DevicePath.Equals(i.DevicePath, StringComparison.InvariantCultureIgnoreCase));

      upgradeDoneMessage = LocalizationProviderHelper.GetLocalizedValue<string>("UpgradeSuccessful");
      // Clearing the flag ends the polling loop in CommandLineUpdate.
      upgradeInProcess = false;

      // Resets the version so the DFU engine's next reported version is accepted again.
      DfuVersion = new SelbeVioVersion();
    }

    /// <summary>
    /// Copies the error details into bindable properties, unlocks and reselects the device, then
    /// reports the error and ends the command-line wait.
    /// </summary>
    private void OnUpgradeError(UpgradeError e)
    {
      UpgradeOperation = e.UpgradeOperation;
      UpgradeState = e.UpgradeState;
      MainRequest = e.MainRequest;
      SubRequest = e.SubRequest;
      DeviceError = e.DeviceError;

      selbeVioSelection.LockSelection = false;

      //Select the new device by its path
      selbeVioSelection.SelectDevice(d => d.DevicePath.Equals(e.DevicePath, StringComparison.InvariantCultureIgnoreCase));
      // A message box is shown only outside command-line mode; its task is not awaited, so the
      // handler goes on at once.
      if (commandLineOptions.CommandLineMode == false)
      {
        commonDialog.ShowMessageBoxAsync(e.DeviceErrorMessage,
        LocalizationProviderHelper.GetLocalizedValue<string>("UpgradeError"),
        WpfMessageBoxButton.OK,
        WpfMessageBoxImage.Error);
      }

      // Quiet mode keeps only the generic error text; otherwise the device's error message is
      // appended in parentheses.
      if (commandLineOptions.Quiet)
      {
        upgradeDoneMessage = LocalizationProviderHelper.GetLocalizedValue<string>("UpgradeError");
      }
      else
      {
        upgradeDoneMessage = LocalizationProviderHelper.GetLocalizedValue<string>("UpgradeError")
          + " (" + e.DeviceErrorMessage + ")";
      }

      upgradeInProcess = false;
    }

    /// <summary>
    /// Restores every error property to the value its field starts with.
    /// </summary>
    private void ClearError()
    {
      UpgradeOperation = UpgradeOperation.None;
      UpgradeState = UpgradeState.None;
      MainRequest = UpgradeRequest.None;
      SubRequest = UpgradeRequest.None;
      DeviceError = DeviceError.UnknownError;
    }

    /// <summary>
    /// Disposes all subscriptions, both commands and the dialog-state subject together.
    /// </summary>
    public void Dispose() => disposables.Dispose();
  }
}
