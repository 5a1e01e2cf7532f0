using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using MaterialDesignThemes.Wpf;
using ReactiveUI;
using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Core.Models;
using SelbeVio.Dashboard.Core.ViewModels;
using SelbeVio.Dashboard.Diagnostics.ViewModels;
using SelbeVio.Dashboard.Resources.Services;

namespace SelbeVio.Dashboard.Configuration.ViewModels
{
  /// <summary>
  /// ViewModel for stylus settings.
  /// </summary>
  /// <seealso cref="SettingsViewModelBase" />
  public class StylusSettingsViewModel : SettingsViewModelBase
  {
    /// <summary>
    /// The stylus diameter increment
    /// </summary>
    private static readonly double STYLUS_DIAMETER_INCREMENT = 0.01;

    /// <summary>
    /// The stylus minimum diameter minimum range minimum
    /// </summary>
    private static readonly double STYLUS_DIAMETER_MINIMUM_RANGE_MIN = 0;

    /// <summary>
    /// The stylus maximum diameter range maximum
    /// </summary>
    private static readonly double STYLUS_DIAMETER_MAXIMUM_RANGE_MAX = 25;

    /// <summary>
    /// The stylus minimum diameter minimum range maximum
    /// </summary>
    private static readonly double STYLUS_DIAMETER_MINIMUM_RANGE_MAX =
      STYLUS_DIAMETER_MAXIMUM_RANGE_MAX - STYLUS_DIAMETER_INCREMENT;

    /// <summary>
    /// The stylus maximum diameter range minimum
    /// </summary>
    private static readonly double STYLUS_DIAMETER_MAXIMUM_RANGE_MIN =
      STYLUS_DIAMETER_MINIMUM_RANGE_MIN + STYLUS_DIAMETER_INCREMENT;

    /// <summary>
    /// The eraser diameter increment
    /// </summary>
    private static readonly double ERASER_DIAMETER_INCREMENT = 0.01;

    /// <summary>
    /// The eraser minimum diameter minimum range minimum
    /// </summary>
    private static readonly double ERASER_DIAMETER_MINIMUM_RANGE_MIN = 0;

    /// <summary>
    /// The eraser maximum diameter range maximum
    /// </summary>
    private static readonly double ERASER_DIAMETER_MAXIMUM_RANGE_MAX = 115;

    /// <summary>
    /// The eraser minimum diameter minimum range maximum
    /// </summary>
    private static readonly double ERASER_DIAMETER_MINIMUM_RANGE_MAX =
      ERASER_DIAMETER_MAXIMUM_RANGE_MAX - ERASER_DIAMETER_INCREMENT;

    /// <summary>
    /// The eraser maximum diameter range minimum
    /// </summary>
    private static readonly double ERASER_DIAMETER_MAXIMUM_RANGE_MIN =
      ERASER_DIAMETER_MINIMUM_RANGE_MIN + ERASER_DIAMETER_INCREMENT;

    /// <summary>
    /// The show stylus enable
    /// </summary>
    private ObservableAsPropertyHelper<bool> showStylusEnable;

    /// <summary>
    /// The show stylus minimum maximum diameter
    /// </summary>
    private ObservableAsPropertyHelper<bool> showStylusMinMaxDiameter;

    /// <summary>
    /// The show eraser enable
    /// </summary>
    private ObservableAsPropertyHelper<bool> showEraserEnable;

    /// <summary>
    /// The show eraser minimum maximum diameter
    /// </summary>
    private ObservableAsPropertyHelper<bool> showEraserMinMaxDiameter;

    /// <summary>
    /// The show item
    /// </summary>
    private ObservableAsPropertyHelper<bool> showItem;

    /// <summary>
    /// The disposed
    /// </summary>
    private bool disposed;

    /// <summary>
    /// Initializes a new instance of the <see cref="StylusSettingsViewModel" /> class.
    /// </summary>
    [Obsolete("Only use for design mode support")]
    public StylusSettingsViewModel()
      : this(new DeviceSupports(true), Observable.Return(ConfigurationViewMode.StylusSettings),
        SelbeVioSettings.CreateDesignerSettings(true), null, null, null, null)
    {
    }

    /// <summary>
    /// The stylus maximum diameter
    /// </summary>
    private double stylusMaximumDiameter = STYLUS_DIAMETER_MAXIMUM_RANGE_MAX;

    /// <summary>
    /// The stylus minimum diameter
    /// </summary>
    private double stylusMinimumDiameter = STYLUS_DIAMETER_MINIMUM_RANGE_MIN;

    /// <summary>
    /// The eraser minimum diameter
    /// </summary>
    private double eraserMinimumDiameter = ERASER_DIAMETER_MINIMUM_RANGE_MIN;

    /// <summary>
    /// The eraser maximum diameter
    /// </summary>
    private double eraserMaximumDiameter = ERASER_DIAMETER_MAXIMUM_RANGE_MAX;

    /// <summary>
    /// The disposable objects
    /// </summary>
    private readonly CompositeDisposable disposables = new CompositeDisposable();

    /// <summary>
    /// Initializes a new instance of the <see cref="StylusSettingsViewModel"/> class.
    /// </summary>
    /// <param name="ds">The device support.</param>
    /// <param name="cm">The configuration view mode.</param>
    /// <param name="settings">The SelbeVio settings.</param>
    /// <param name="monitor">The reactive device monitor.</param>
    /// <param name="screenUnit">The screen unit converter.</param>
    /// <param name="hostWnd">The host window.</param>
    /// <param name="commonDlg">The common dialog.</param>
    public StylusSettingsViewModel(DeviceSupports ds, IObservable<ConfigurationViewMode> cm, SelbeVioSettings settings,
      IReactiveDeviceMonitor monitor, IScreenUnitConverter screenUnit, IHostWindowService hostWnd,
      ICommonDialogService commonDlg) : base(settings)
    {
      // Places this page in the MouseFocus settings group with a localized name and a stylus icon.
      Group = SettingsGroup.MouseFocus;
      Name = LocalizationProviderHelper.GetLocalizedValue<string>(nameof(Resources.Translations.Settings));
      Icon = PackIconKind.StylusPenButton;

      // Runs a stylus calibration in its own view model. The using block disposes it whether
      // calibration succeeds, is cancelled or throws.
      CalibrateStylusCommand = ReactiveCommand.CreateFromTask(async unit =>
      {
        using (var calibrateStylusVm = new CalibrateStylusViewModel(monitor, screenUnit, hostWnd, commonDlg))
        {
          // Measured sizes are stored only when StartCommand yields true. Otherwise the current
          // settings are kept.
          if (await calibrateStylusVm.StartCommand.Execute(StylusMode.Stylus))
          {
            // These writes go through the same separation and clamping subscriptions as manual
            // edits. Stored values can therefore be adjusted to stay apart and within range.
            settings.StylusMinimumDiameter = calibrateStylusVm.SizeMinimum;
            settings.StylusMaximumDiameter = calibrateStylusVm.SizeMaximum;
          }
        }

        // The command has no result; completion alone tells the caller that calibration ended.
        return Unit.Default;
      }).DisposeWith(disposables);

      // Same flow as stylus calibration, run in eraser mode.
      CalibrateEraserCommand = ReactiveCommand.CreateFromTask(async unit =>
      {
        using (var calibrateEraserVm = new CalibrateStylusViewModel(monitor, screenUnit, hostWnd, commonDlg))
        {
          // Measured eraser sizes are stored only when StartCommand yields true.
          if (await calibrateEraserVm.StartCommand.Execute(StylusMode.Eraser))
          {
            // These writes go through the eraser separation and clamping subscriptions below.
            settings.EraserMinimumDiameter = calibrateEraserVm.SizeMinimum;
            settings.EraserMaximumDiameter = calibrateEraserVm.SizeMaximum;
          }
        }

        return Unit.Default;
      }).DisposeWith(disposables);

      #region Stylus

      // Handlers are marshalled to the UI thread, because their writes change settings that the
      // view is bound to.
      SelbeVioSettings.WhenAnyValue(s => s.StylusMaximumDiameter)
        .ObserveOn(RxApp.MainThreadScheduler)
        .Subscribe(d =>
        {
          // Keeps the minimum at least one increment below the new maximum. For example, a maximum
          // of 10.00 with a minimum of 12.00 pushes the minimum down to 9.99, while a minimum of
          // 5.00 is left alone. Writing the minimum also fires the minimum subscription below,
          // which pushes the maximum back up only if it is not already above the minimum.
          SelbeVioSettings.StylusMinimumDiameter =
            Math.Min(d - STYLUS_DIAMETER_INCREMENT, SelbeVioSettings.StylusMinimumDiameter);

          // Clamping to the allowed range happens only while the device reports stylus support.
          // Otherwise the separation rule above still applies, but out-of-range values are kept as
          // they are.
          if (ShowStylusEnable)
          {
            // Reads the settings value again rather than d, because the separation step just above
            // may have changed the settings. A clamped write fires this subscription again with an
            // in-range value, so it changes nothing further.
            if (SelbeVioSettings.StylusMaximumDiameter > StylusMaximumDiameterMax)
            {
              SelbeVioSettings.StylusMaximumDiameter = StylusMaximumDiameterMax;
            }
            else if (SelbeVioSettings.StylusMaximumDiameter < StylusMaximumDiameterMin)
            {
              SelbeVioSettings.StylusMaximumDiameter = StylusMaximumDiameterMin;
            }
          }
        })
        .DisposeWith(disposables);

      SelbeVioSettings.WhenAnyValue(s => s.StylusMinimumDiameter)
        .ObserveOn(RxApp.MainThreadScheduler)
        .Subscribe(d =>
        {
          // Mirror of the maximum rule: keeps the maximum at least one increment above the new
          // minimum. For example, a minimum of 20.00 with a maximum of 15.00 raises the maximum to
          // 20.01, while a maximum of 22.00 is left alone.
          SelbeVioSettings.StylusMaximumDiameter =
            Math.Max(d + STYLUS_DIAMETER_INCREMENT, SelbeVioSettings.StylusMaximumDiameter);

          // With stylus support, the minimum is kept within 0 to 24.99, the top being the overall
          // maximum minus one increment.
          if (ShowStylusEnable)
          {
            if (SelbeVioSettings.StylusMinimumDiameter > StylusMinimumDiameterMax)
            {
              SelbeVioSettings.StylusMinimumDiameter = StylusMinimumDiameterMax;
            }
            else if (SelbeVioSettings.StylusMinimumDiameter < StylusMinimumDiameterMin)
            {
              SelbeVioSettings.StylusMinimumDiameter = StylusMinimumDiameterMin;
            }
          }
        })
        .DisposeWith(disposables);

      #endregion Stylus

      #region Eraser

      SelbeVioSettings.WhenAnyValue(s => s.EraserMaximumDiameter)
        .ObserveOn(RxApp.MainThreadScheduler)
        .Subscribe(d =>
        {
          // Same separation rule as the stylus, using the eraser increment. For example, a maximum
          // of 50.00 with a minimum of 60.00 lowers the minimum to 49.99.
          SelbeVioSettings.EraserMinimumDiameter =
            Math.Min(d - ERASER_DIAMETER_INCREMENT, SelbeVioSettings.EraserMinimumDiameter);

          // Clamping runs only while the device reports eraser support. The maximum is kept within
          // 0.01 to 115.
          if (ShowEraserEnable)
          {
            if (SelbeVioSettings.EraserMaximumDiameter > EraserMaximumDiameterMax)
            {
              SelbeVioSettings.EraserMaximumDiameter = EraserMaximumDiameterMax;
            }
            else if (SelbeVioSettings.EraserMaximumDiameter < EraserMaximumDiameterMin)
            {
              SelbeVioSettings.EraserMaximumDiameter = EraserMaximumDiameterMin;
            }
          }
        })
        .DisposeWith(disposables);

      SelbeVioSettings.WhenAnyValue(s => s.EraserMinimumDiameter)
        .ObserveOn(RxApp.MainThreadScheduler)
        .Subscribe(d =>
        {
          // Keeps the eraser maximum at least one increment above the new minimum. For example, a
          // minimum of 114.99 with a maximum of 100 raises the maximum to 115.
          SelbeVioSettings.EraserMaximumDiameter =
            Math.Max(d + ERASER_DIAMETER_INCREMENT, SelbeVioSettings.EraserMaximumDiameter);

          // With eraser support, the minimum is kept within 0 to 114.99.
          if (ShowEraserEnable)
          {
            if (SelbeVioSettings.EraserMinimumDiameter > EraserMinimumDiameterMax)
            {
              SelbeVioSettings.EraserMinimumDiameter = EraserMinimumDiameterMax;
            }
            else if (SelbeVioSettings.EraserMinimumDiameter < EraserMinimumDiameterMin)
            {
              SelbeVioSettings.EraserMinimumDiameter = EraserMinimumDiameterMin;
            }
          }
        })
        .DisposeWith(disposables);

      #endregion Eraser

      #region Support

      // Each source emits the device's current support flag at once and again on every change.
      // These bools drive both visibility and clamping.
      var stylusEnableSupport = ds.WhenAnyValue(x => x.StylusEnable);
      var stylusMinimumDiameterSupport = ds.WhenAnyValue(x => x.StylusMinimumArea);
      var stylusMaximumDiameterSupport = ds.WhenAnyValue(x => x.StylusMaximumArea);
      var eraserEnableSupport = ds.WhenAnyValue(x => x.EraserEnable);
      var eraserMinimumDiameterSupport = ds.WhenAnyValue(x => x.EraserMinimumArea);
      var eraserMaximumDiameterSupport = ds.WhenAnyValue(x => x.EraserMaximumArea);

      // ShowStylusEnable is also read by the stylus clamping handlers, so stylus values are
      // range-checked only while this flag is true.
      stylusEnableSupport.ObserveOn(RxApp.MainThreadScheduler)
        .ToProperty(this, x => x.ShowStylusEnable, out showStylusEnable)
        .DisposeWith(disposables);

      stylusMinimumDiameterSupport.CombineLatest(stylusMaximumDiameterSupport, (min, max) => min || max)
        .ObserveOn(RxApp.MainThreadScheduler)
        .ToProperty(this, x => x.ShowStylusMinMaxDiameter, out showStylusMinMaxDiameter)
        .DisposeWith(disposables);

      // ShowEraserEnable is also read by the eraser clamping handlers, so eraser values are
      // range-checked only while this flag is true.
      eraserEnableSupport.ObserveOn(RxApp.MainThreadScheduler)
        .ToProperty(this, x => x.ShowEraserEnable, out showEraserEnable)
        .DisposeWith(disposables);

      eraserMinimumDiameterSupport.CombineLatest(eraserMaximumDiameterSupport, (min, max) => min || max)
        .ObserveOn(RxApp.MainThreadScheduler)
        .ToProperty(this, x => x.ShowEraserMinMaxDiameter, out showEraserMinMaxDiameter)
        .DisposeWith(disposables);

      // The page item is shown if the device supports any stylus or eraser option. CombineLatest
      // emits only after all six sources have produced a value. WhenAnyValue supplies the current
      // value at once, so the item becomes visible as soon as the view model is built.
      Observable.CombineLatest(
          stylusEnableSupport, stylusMinimumDiameterSupport, stylusMaximumDiameterSupport,
          eraserEnableSupport, eraserMinimumDiameterSupport, eraserMaximumDiameterSupport,
          (s1, s2, s3, s4, s5, s6) => s1 || s2 || s3 || s4 || s5 || s6)
        .ObserveOn(RxApp.MainThreadScheduler)
        .ToProperty(this, vm => vm.ShowItem, out showItem)
        .DisposeWith(disposables);

      #endregion Support
    }

    /// <summary>
    /// Gets the stylus diameter increment.
    /// </summary>
    /// <value>The stylus diameter increment.</value>
    /// <remarks>Limit for making decimal value to align to range with precision of diameter increment.</remarks>
    public double StylusDiameterIncrement => STYLUS_DIAMETER_INCREMENT;

    /// <summary>
    /// Gets the stylus maximum diameter minimum.
    /// </summary>
    /// <value>The stylus maximum diameter minimum.</value>
    /// <remarks>stylus maximum diameter minimum offset from stylus minimum diameter.</remarks>
    public double StylusMaximumDiameterMin => STYLUS_DIAMETER_MAXIMUM_RANGE_MIN;

    /// <summary>
    /// Gets the stylus minimum diameter minimum.
    /// </summary>
    /// <value>The stylus minimum diameter minimum.</value>
    /// <remarks>stylus minimum diameter minimum offset from 0.</remarks>
    public double StylusMinimumDiameterMin => STYLUS_DIAMETER_MINIMUM_RANGE_MIN;

    /// <summary>
    /// Gets the stylus minimum diameter maximum.
    /// </summary>
    /// <value>The stylus minimum diameter maximum.</value>
    /// <remarks>stylus minimum diameter maximum offset from stylus maximum diameter.</remarks>
    public double StylusMinimumDiameterMax => STYLUS_DIAMETER_MINIMUM_RANGE_MAX;

    /// <summary>
    /// Gets the stylus maximum diameter maximum.
    /// </summary>
    /// <value>The stylus maximum diameter maximum.</value>
    /// <remarks>stylus maximum diameter maximum offset from 25.0.</remarks>
    public double StylusMaximumDiameterMax => STYLUS_DIAMETER_MAXIMUM_RANGE_MAX;

    /// <summary>
    /// Gets or sets the stylus maximum diameter.
    /// </summary>
    /// <value>The stylus maximum diameter.</value>
    public double StylusMaximumDiameter
    {
      get => stylusMaximumDiameter;
      set => this.RaiseAndSetIfChanged(ref stylusMaximumDiameter, value);
    }

    /// <summary>
    /// Gets or sets the stylus minimum diameter.
    /// </summary>
    /// <value>The stylus minimum diameter.</value>
    public double StylusMinimumDiameter
    {
      get => stylusMinimumDiameter;
      set => this.RaiseAndSetIfChanged(ref stylusMinimumDiameter, value);
    }

    /// <summary>
    /// Gets the eraser diameter increment.
    /// </summary>
    /// <value>The eraser diameter increment.</value>
    /// <remarks>Limit for making decimal value to align to range with precision of diameter increment.</remarks>
    public double EraserDiameterIncrement => ERASER_DIAMETER_INCREMENT;

    /// <summary>
    /// Gets the eraser maximum diameter minimum.
    /// </summary>
    /// <value>The eraser maximum diameter minimum.</value>
    /// <remarks>eraser maximum diameter minimum offset from eraser minimum diameter.</remarks>
    public double EraserMaximumDiameterMin => ERASER_DIAMETER_MAXIMUM_RANGE_MIN;

    /// <summary>
    /// Gets the eraser maximum diameter maximum.
    /// </summary>
    /// <value>The eraser maximum diameter maximum.</value>
    /// <remarks>eraser maximum diameter maximum offset from 115.0.</remarks>
    public double EraserMaximumDiameterMax => ERASER_DIAMETER_MAXIMUM_RANGE_MAX;

    /// <summary>
    /// Gets the eraser minimum diameter minimum.
    /// </summary>
    /// <value>The eraser minimum diameter minimum.</value>
    /// <remarks>eraser minimum diameter minimum offset from 0.</remarks>
    public double EraserMinimumDiameterMin => ERASER_DIAMETER_MINIMUM_RANGE_MIN;

    /// <summary>
    /// Gets the eraser minimum diameter maximum.
    /// </summary>
    /// <value>The eraser minimum diameter maximum.</value>
    /// <remarks>eraser minimum diameter maximum offset from eraser maximum diameter.</remarks>
    public double EraserMinimumDiameterMax => ERASER_DIAMETER_MINIMUM_RANGE_MAX;

    /// <summary>
    /// Gets or sets the eraser minimum diameter.
    /// </summary>
    /// <value>The eraser minimum diameter.</value>
    public double EraserMinimumDiameter
    {
      get => eraserMinimumDiameter;
      set => this.RaiseAndSetIfChanged(ref eraserMinimumDiameter, value);
    }

    /// <summary>
    /// Gets or sets the eraser maximum diameter.
    /// </summary>
    /// <value>The eraser maximum diameter.</value>
    public double EraserMaximumDiameter
    {
      get => eraserMaximumDiameter;
      set => this.RaiseAndSetIfChanged(ref eraserMaximumDiameter, value);
    }

    /// <summary>
    /// Gets a value indicating whether show stylus enable.
    /// </summary>
    /// <value><c>true</c> if show stylus enable; otherwise, <c>false</c>.</value>
    public bool ShowStylusEnable => showStylusEnable.Value;

    /// <summary>
    /// Gets a value indicating whether show stylus minimum maximum diameter.
    /// </summary>
    /// <value><c>true</c> if show stylus minimum maximum diameter; otherwise, <c>false</c>.</value>
    public bool ShowStylusMinMaxDiameter => showStylusMinMaxDiameter.Value;

    /// <summary>
    /// Gets a value indicating whether show eraser enable.
    /// </summary>
    /// <value><c>true</c> if show eraser enable; otherwise, <c>false</c>.</value>
    public bool ShowEraserEnable => showEraserEnable.Value;

    /// <summary>
    /// Gets a value indicating whether show eraser minimum maximum diameter.
    /// </summary>
    /// <value><c>true</c> if show eraser minimum maximum diameter; otherwise, <c>false</c>.</value>
    public bool ShowEraserMinMaxDiameter => showEraserMinMaxDiameter.Value;

    /// <summary>
    /// Gets a value indicating whether this <see cref="SettingsViewModelBase"/> is show.
    /// </summary>
    /// <value><c>true</c> if show; otherwise, <c>false</c>.</value>
    public override bool ShowItem => showItem.Value;

    /// <summary>
    /// Gets the calibrate stylus command.
    /// </summary>
    /// <value>The calibrate stylus command.</value>
    public ReactiveCommand<Unit, Unit> CalibrateStylusCommand { get; private set; }

    /// <summary>
    /// Gets the calibrate eraser command.
    /// </summary>
    /// <value>The calibrate eraser command.</value>
    public ReactiveCommand<Unit, Unit> CalibrateEraserCommand { get; private set; }

    /// <summary>
    /// Releases unmanaged and - optionally - managed resources.
    /// </summary>
    /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
    protected override void Dispose(bool disposing)
    {
      // The flag makes repeated Dispose calls do nothing. The composite holds both commands and
      // every subscription, so disposing it stops all clamping and visibility updates.
      if (!disposed)
      {
        if (disposing)
        {
          // Disposed only on the managed path, since the composite holds managed Rx subscriptions
          // and commands.
          disposables.Dispose();
        }

        disposed = true;
      }
    }
  }
}
