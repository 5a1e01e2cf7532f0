/*
 * Shows one device's per-LED readings as a log-scaled line chart with shaded bar regions, a
 * zoomable X range, LED selection and optional XML export. The constructor builds the bar
 * sections, creates the commands and subscribes to zoom, theme and device updates. Zoom bounds are
 * clamped by two subscriptions that write back into the same properties, so each correction
 * re-enters its own handler. Every subscription and command is added to one CompositeDisposable,
 * which Dispose releases.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Windows.Media;
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Wpf;
using ReactiveUI;
using LiveCharts.Helpers;
using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Core.Events;
using SelbeVio.Dashboard.Diagnostics.Models;
using SelbeVio.Dashboard.Resources;
using SelbeVio.Dashboard.Resources.Helpers;
using SelbeVio.Dashboard.Resources.Services;
using static SelbeVio.Dashboard.Resources.Translations;
using SelbeVio.Models;
using Splat;
using System.Reactive.Disposables;
using SelbeVio.Dashboard.Core.Helpers;

namespace SelbeVio.Dashboard.Diagnostics.ViewModels
{
    /// <summary>
    /// View model behind the LED chart window; all setup happens in the constructor and the rest of
    /// the class exposes bindable state.
    /// </summary>
    public class LedDataViewModel : HostWindowViewModel
    {
        private ICommonDialogService commonDialog;
        private readonly DashboardSettings settings;
        private ReactiveDeviceConfiguration deviceConfiguration;
        private ReactiveList<string> labels;
        /// <summary>
        /// Smallest visible X span, in LEDs, that the zoom clamps enforce.
        /// </summary>
        private int minLedZoom = 3;
        /// <summary>
        /// Highest LED index that zooming may reach; starts at 3 and is refreshed from LedList
        /// before it is used.
        /// </summary>
        private double maxLedIndex = 3;
        /// <summary>
        /// Y values are plotted as log10, so axis labels undo the log: 3 becomes 10^3 = 1000 and
        /// prints as "1,000" with the culture's group separator.
        /// </summary>
        private Func<double, string> formatter = value =>
        {
            // NaN, zero and negative axis positions all print as "0" instead of a fraction below
            // one.
            if (double.IsNaN(value) || value <= 0)
            {
                return "0";
            }
            return Math.Round(Math.Pow(10, value), 0, MidpointRounding.AwayFromZero).ToString("N0");
        };
        /// <summary>
        /// Starts the Y axis at log10(10000) = 4 until the first device update recomputes it.
        /// </summary>
        private double maxValueY = Math.Log10(10000);
        private SeriesCollection seriesCollection;
        private SectionsCollection sectionsCollection;
        /// <summary>
        /// NaN on both X bounds marks the unzoomed state; ClearZoom sets it back and ResetZoom is
        /// disabled while it holds.
        /// </summary>
        private double minValueX = double.NaN;
        private double maxValueX = double.NaN;
        private string lastSetupUpdateTime;
        private string importFileName = string.Empty;
        private bool showFileName;
        private bool disposed;

        public LedDataViewModel(ReactiveDeviceConfiguration configuration, string lastRequestSetupTime = "", string fileName = "", DeviceMediaConfiguration exportData = null)
        {
            this.settings = Locator.Current.GetService<DashboardSettings>();

            this.DeviceConfiguration = configuration;
            // One text label per LED, "0" up to TotalLeds - 1, matching the X index of each point.
            this.Labels
                = new ReactiveList<string>(
                    Enumerable.Range(0, this.DeviceConfiguration.TotalLeds).Select(l => l.ToString())
                );

            // color devices
            SolidColorBrush segmentColor = new SolidColorBrush(Colors.White) { Opacity = 0.1 };
            SectionsCollection sectionsCollection = new SectionsCollection();
            // Index of the last bar; it is -1 for an empty bar list, so the loop adds no sections.
            var count = this.DeviceConfiguration.LedBarList.Count - 1;
            for (int i = 0; i <= count; i++)
            {
                var bar = this.DeviceConfiguration.LedBarList[i];
                AxisSection section = null;
                // Sections edge at half indices so each bar covers its LEDs fully. For bars
                // starting at 0, 10 and 20 with counts 10, 10 and 5, they span 0–9.5, 9.5–19.5 and
                // 19.5–24. The first and last sections stop at the outer LED index instead of a
                // half step past it. A single bar takes this first branch.
                if (i == 0)
                {
                    section = new AxisSection
                    {
                        Value = bar.Start,
                        SectionWidth = bar.Count - 0.5,
                        Fill = segmentColor,
                        StrokeThickness = 1,
                        Stroke = Brushes.SlateBlue
                    };
                }
                else if (count == i)
                {
                    section = new AxisSection
                    {
                        Value = bar.Start - 0.5,
                        SectionWidth = bar.Count - 0.5,
                        Fill = segmentColor,
                        StrokeThickness = 1,
                        Stroke = Brushes.SlateBlue
                    };
                }
                else
                {
                    section = new AxisSection
                    {
                        Value = bar.Start - 0.5,
                        SectionWidth = bar.Count,
                        Fill = segmentColor,
                        StrokeThickness = 1,
                        Stroke = Brushes.SlateBlue
                    };
                }

                sectionsCollection.Add(section);
            }
            this.SectionsCollection = sectionsCollection;

            this.KeySelectCamera = ReactiveCommand.Create<string>(key => this.DeviceConfiguration.SelectCamera(key));

            // Sends the selected LED's X position, cast to an int index, on the message bus with
            // the device's InstanceId; points of any other type send nothing.
            this.SelectLed = ReactiveCommand.Create((ChartPoint point) =>
            {
                if (point.Instance is LedChartPoint p)
                {
                    MessageBus.Current.SendMessage(new LedSelectedEvent((int)p.X, this.DeviceConfiguration.InstanceId));
                }

                return Unit.Default;
            }).DisposeWith(this.disposables);

            // Sends -1 to clear the selection and is enabled only while the device reports a
            // selected LED of 0 or more.
            this.ClearLed = ReactiveCommand.Create((Unit _) =>
            {
                MessageBus.Current.SendMessage(new LedSelectedEvent(-1, this.DeviceConfiguration.InstanceId));
                return Unit.Default;
            }, this.WhenAnyValue(vm => vm.DeviceConfiguration.SelectedLed, (led) => led >= 0).ObserveOn(RxApp.MainThreadScheduler)).DisposeWith(this.disposables);

            this.ClearZoom = ReactiveCommand.Create((Unit _) =>
            {
                // Chained assignment sets MinValueX first, then MaxValueX; NaN fails every
                // comparison in the clamp handlers, so neither is corrected.
                this.MaxValueX = this.MinValueX = double.NaN;
                return Unit.Default;
            }, this.WhenAnyValue(vm => vm.MinValueX, vm => vm.MaxValueX, (min, max) => !double.IsNaN(min) || !double.IsNaN(max)).ObserveOn(RxApp.MainThreadScheduler)).DisposeWith(this.disposables);

            // Zooms out to the full range, 0 to the last LED index. The enable check reads
            // maxLedIndex when it evaluates but does not observe it. Because comparisons with NaN
            // are false, the command is disabled in the unzoomed NaN state.
            this.ResetZoom = ReactiveCommand.Create((Unit _) =>
                {
                    this.MinValueX = 0;
                    if (this.DeviceConfiguration?.LedList?.Count is not null)
                    {
                        this.maxLedIndex = this.DeviceConfiguration.LedList.Count - 1.0D;
                    }

                    this.MaxValueX = this.maxLedIndex;
                    return Unit.Default;
                },
                this.WhenAnyValue(vm => vm.MinValueX, vm => vm.MaxValueX,
                    (min, max) => min > 0 || max < this.maxLedIndex).ObserveOn(RxApp.MainThreadScheduler))
                .DisposeWith(this.disposables);

            // Keeps the lower bound at 0 or above and at least minLedZoom below the upper bound.
            // With MaxValueX 20, setting 19 is corrected to 17.
            this.WhenAnyValue(v => v.MinValueX)
                .Subscribe(v =>
                {
                    if (v < 0)
                    {
                        this.MinValueX = 0;
                    }
                    else if (this.MaxValueX - v < this.minLedZoom)
                    {
                        this.MinValueX = this.MaxValueX - this.minLedZoom;
                    }
                })
                .DisposeWith(this.disposables);

            this.WhenAnyValue(v => v.MaxValueX)
                .Subscribe(v =>
                {
                    // LedList?.Count yields null when the configuration or list is missing; the
                    // last known maxLedIndex is then kept.
                    if (this.DeviceConfiguration?.LedList?.Count is not null)
                    {
                        this.maxLedIndex = this.DeviceConfiguration.LedList.Count - 1.0D;
                    }

                    // With 50 LEDs the limit is 49, so 60 becomes 49. A span narrower than
                    // minLedZoom moves the upper bound to MinValueX + 3.
                    if (v > this.maxLedIndex)
                    {
                        this.MaxValueX = this.maxLedIndex;
                    }
                    else if (v - this.MinValueX < this.minLedZoom)
                    {
                        this.MaxValueX = this.MinValueX + this.minLedZoom;
                    }
                })
                .DisposeWith(this.disposables);


            // Axis stroke follows the theme, black for "Dark" and light gray otherwise, and
            // updates whenever AppTheme changes.
            settings.WhenAnyValue(a => a.AppTheme)
                .Subscribe(a =>
                {
                    if (a == "Dark")
                    {
                        this.StrokeColor = System.Windows.Media.Brushes.Black;
                    }
                    else
                    {
                        this.StrokeColor = System.Windows.Media.Brushes.LightGray;
                    }
                })
                .DisposeWith(disposables);

            // StartWith builds the chart once from the current data without waiting for a device
            // update. Each later update rebuilds the Y range and all three series on the UI
            // thread.
            this.DeviceConfiguration.UpdateObservable
                .StartWith(Unit.Default)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    // The highest of every LED's Max and Value sets the Y range. For 2500, log10
                    // gives about 3.4 and Ceiling raises it to 4. With no LEDs or all zero, the
                    // top stays at 1.
                    double max = this.DeviceConfiguration.LedList.Aggregate(0.0, (e, l) => Math.Max(e, Math.Max(l.Max, l.Value)));

                    if (max > 0)
                    {
                        max = Math.Ceiling(Math.Log10(max));
                    }
                    else
                    {
                        max = 1;
                    }
                    this.MaxValueY = max;

                    if (this.SectionsCollection != null || this.SectionsCollection.Count == 0)
                    {
                        // Points map X straight through and Y to log10; values at or below 1 plot
                        // at 0 or below, and non-positive ones are forced to 0. For example, 1000
                        // plots at 3.
                        var config = Mappers.Xy<LedChartPoint>()
                            .X(point => point.X)
                            .Y(point => point.Y > 0 ? Math.Log10(point.Y) : 0)
                            .Fill(point => point.Fill);

                        // Series colors read AppTheme only here, so after a theme change they keep
                        // their old colors until the next device update.
                        var dataPlots = new SeriesCollection(config)
                        {
                            new LineSeries
                            {
                                Title = LocalizationProviderHelper.GetText("Maximum"),
                                Values = new ChartValues<LedChartPoint>(this.DeviceConfiguration.LedList.Select(l => l.MaxPoint)),
                                PointGeometry = null,
                                Stroke = this.settings.AppTheme == "Dark" ? Brushes.LightGreen : Brushes.Green,
                                StrokeThickness = 1,
                                Fill = Brushes.Transparent,
                            },
                            new LineSeries
                            {
                                Title = LocalizationProviderHelper.GetText("Minimum"),
                                Values = new ChartValues<LedChartPoint>(this.DeviceConfiguration.LedList.Select(l => l.MinPoint)),
                                PointGeometry = null,
                                Stroke = Brushes.Red,
                                StrokeThickness = 1,
                                Fill = Brushes.Transparent,
                            },
                            new LineSeries
                            {
                                Title = LocalizationProviderHelper.GetText("Value"),
                                Values = new ChartValues<LedChartPoint>(this.DeviceConfiguration.LedList.Select(l => l.ValuePoint)),
                                PointGeometry = DefaultGeometries.Circle,
                                Stroke = this.settings.AppTheme == "Dark" ? Brushes.WhiteSmoke : Brushes.Black,
                                StrokeThickness = this.settings.AppTheme == "Dark" ? 1.2 : 1.5,
                                Fill = Brushes.Transparent,
                            }
                        };

                        this.SeriesCollection = dataPlots;

                    }
                })
                .DisposeWith(disposables);

            this.lastSetupUpdateTime = lastRequestSetupTime;

            this.commonDialog = Locator.Current.GetService<ICommonDialogService>();

            // Export exists only for live devices; for file-loaded configurations ExportLED stays
            // null.
            if (!this.DeviceConfiguration.FromFile)
            {
                ExportLED = ReactiveCommand.CreateFromTask(
                        async _ =>
                        {
                            // The save dialog opens in the application directory with the given
                            // file name already filled in.
                            SaveFileDialogResult result = await commonDialog.ShowSaveFileDialogAsync(
                                    ExportLEDView,
                                    "xml file(.xml)|*.xml",
                                    Path.Combine(
                                        AppInfo.ApplicationDirectoryPath,
                                        fileName
                                    )
                                );

                            if (result.Success)
                            {
                                // Writes the exportData given to the constructor, not the chart's
                                // current values. The result box shows either the success text or
                                // the writer's error message and is not awaited.
                                var write = await XmlHelper.WriteToFileAsync(result.FilePath, exportData);
                                commonDialog
                                    .ShowMessageBoxAsync(
                                        write.Successful ? ExportLedSuccess : write.ErrorMsg,
                                        WpfMessageBoxButton.OK,
                                        write.Successful ? WpfMessageBoxImage.Success : WpfMessageBoxImage.Error)
                                    .DisposeWith(this.disposables)
                                    .Forget();
                            }
                        })
                    .DisposeWith(this.disposables);
            }

            // A file name marks the view as imported only for file-loaded configurations, and
            // ShowFileName follows from a non-empty name.
            if (this.DeviceConfiguration.FromFile)
            {
                this.importFileName = fileName;
            }

            if (this.importFileName != string.Empty)
            {
                this.showFileName = true;
            }
        }

        public ReactiveDeviceConfiguration DeviceConfiguration
        {
            get => deviceConfiguration;
            set => this.RaiseAndSetIfChanged(ref deviceConfiguration, value);
        }

        public ReactiveList<string> Labels
        {
            get => labels;
            set => this.RaiseAndSetIfChanged(ref labels, value);
        }

        public Func<double, string> Formatter
        {
            get => formatter;
            set => this.RaiseAndSetIfChanged(ref formatter, value);
        }

        public double MaxValueY
        {
            get => maxValueY;
            private set => this.RaiseAndSetIfChanged(ref maxValueY, value);
        }

        public double MinValueX
        {
            get => minValueX;
            set => this.RaiseAndSetIfChanged(ref minValueX, value);
        }

        public double MaxValueX
        {
            get => maxValueX;
            set => this.RaiseAndSetIfChanged(ref maxValueX, value);
        }

        public SeriesCollection SeriesCollection
        {
            get => seriesCollection;
            private set => this.RaiseAndSetIfChanged(ref seriesCollection, value);
        }

        public SectionsCollection SectionsCollection
        {
            get => sectionsCollection;
            private set => this.RaiseAndSetIfChanged(ref sectionsCollection, value);
        }

        public string LastSetupUpdateTime
        {
            get => lastSetupUpdateTime;
            private set => this.RaiseAndSetIfChanged(ref lastSetupUpdateTime, value);
        }

        public string ImportFileName
        {
            get => importFileName;
            private set => this.RaiseAndSetIfChanged(ref importFileName, value);
        }

        public bool ShowFileName
        {
            get => showFileName;
            private set => this.RaiseAndSetIfChanged(ref showFileName, value);
        }

        private readonly CompositeDisposable disposables = new();

        private System.Windows.Media.Brush strokeColor = System.Windows.Media.Brushes.LightGray;

        public System.Windows.Media.Brush StrokeColor
        {
            get => strokeColor;
            private set => this.RaiseAndSetIfChanged(ref strokeColor, value);
        }

        public ReactiveCommand<string, Unit> KeySelectCamera
        {
            get;
            protected set;
        }

        public ReactiveCommand<ChartPoint, Unit> SelectLed
        {
            get;
            protected set;
        }

        public ReactiveCommand<Unit, Unit> ClearLed
        {
            get;
            protected set;
        }

        public ReactiveCommand<Unit, Unit> ClearZoom
        {
            get;
            protected set;
        }

        public ReactiveCommand<Unit, Unit> ExportLED
        {
            get;
            protected set;
        }

        public ReactiveCommand<Unit, Unit> ResetZoom
        {
            get;
            protected set;
        }

        /// <summary>
        /// Releases the subscriptions and commands only once, even if called again; the base class
        /// is still called every time.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    this.disposables.Dispose();
                }
                disposed = true;
            }
            base.Dispose(disposing);
        }
    }
}
