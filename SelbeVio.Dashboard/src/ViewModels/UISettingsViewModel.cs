/*
 * Backs the user-interface settings page. It lists accented Material Design swatches and the draw
 * modes, and turns commands and property changes into updates of the shared DashboardSettings.
 * Reactive subscriptions then push those settings outward: they recolor the MaterialDesign
 * palette, swap the light or dark skin dictionary in the application resources, and save after
 * later changes. Every subscription and resolved service goes into one CompositeDisposable that
 * lives until Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Core.Models;
using SelbeVio.Dashboard.Core.ViewModels;
using SelbeVio.Dashboard.Diagnostics.ViewModels;
using MaterialDesignColors;
using MaterialDesignThemes.Wpf;
using ReactiveUI;
using Splat;

namespace SelbeVio.Dashboard.ViewModels
{
    public class UISettingsViewModel : SettingsViewModelBase, ISupportsActivation
    {
        [Obsolete("Only use for design mode support")]
        public UISettingsViewModel() : this(new SelbeVioSettings(), new DashboardSettings())
        {
        }

        public UISettingsViewModel(SelbeVioSettings selbeVioSettings, DashboardSettings ds) : base(selbeVioSettings)
        {
            this.Activator = new ViewModelActivator();
            this.disposables = new CompositeDisposable();

            this.settings = ds;
            this.DiagnosticsVisualizer = Locator.Current.GetService<VisualizerViewModel>().DisposeWith(this.disposables);

            Name = LocalizationProviderHelper.GetLocalizedValue<string>("UserInterface");
            Icon = PackIconKind.MoveResizeVariant;

            this.Swatches = new ReactiveList<Swatch>();
            // Takes the first 18 swatches and only then keeps the accented ones, so the list can
            // hold fewer than 18.
            this.Swatches.AddRange(new SwatchesProvider().Swatches.Take(18).Where(x => x.IsAccented));

            // Enum declaration order sets the list order.
            this.DrawModes = Enum.GetValues(typeof(DrawMode)).Cast<DrawMode>().ToList();
            // Seeded from the loaded settings. The CurrentDrawMode subscription below writes this
            // same value back on its first emission.
            this.CurrentDrawMode = settings.Diagnostics.DrawMode;

            // Only records the swatch name. The AccentColor subscription applies the colors, and
            // the second save subscription persists the change.
            this.ChangePrimary = ReactiveCommand.Create<Swatch>((x) => {
                var theme = x;
                ds.AccentColor = theme.Name;
            });

            // Applies the palette and skin right away and records "Dark" or "Light". The AppTheme
            // subscription below may then run the same switch again when it sees the new value.
            this.ToggleBase = ReactiveCommand.Create<Boolean>((x) => {
                PaletteHelper palleteHelper = new PaletteHelper();
                palleteHelper.SetLightDark(x);
                ds.AppTheme = x ? "Dark" : "Light";
                this.SetLightDark(x);
            });

            // The same swatch name becomes both the primary and the accent color. Null is filtered
            // out, so an unset accent leaves the palette alone.
            this.settings.WhenAnyValue(x => x.AccentColor)
                .Where(x => x != null)
                .Subscribe(x => {
                    PaletteHelper palleteHelper = new PaletteHelper();
                    palleteHelper.ReplacePrimaryColor(x);
                    palleteHelper.ReplaceAccentColor(x);
                })
                .DisposeWith(this.disposables);

            this.settings.WhenAnyValue(x => x.AppTheme)
                .Where(x => x != null)
               .Subscribe(x => {
                    // Any value other than "Dark", such as "Light", selects the light base and
                    // skin.
                    this.IsDark = x == "Dark" ? true : false;
                    PaletteHelper palleteHelper = new PaletteHelper();
                    palleteHelper.SetLightDark(this.IsDark);
                    SetLightDark(this.IsDark);
                })
               .DisposeWith(this.disposables);

            // Pushes the picker's choice into the settings, which in turn triggers the save
            // subscription below.
            this.WhenAnyValue(x => x.CurrentDrawMode)
                .Subscribe(x => settings.Diagnostics.DrawMode = x)
                .DisposeWith(this.disposables);

            // WhenAnyValue emits the current values when subscribed. Skip(1) drops that first
            // tuple, so subscribing alone does not save, while each later change to any of the
            // five values saves.
            this.settings.WhenAnyValue(x => x.Diagnostics.DrawingModeColorEnable,
                              x => x.Diagnostics.DrawingThicknessEnable,
                              x => x.Diagnostics.TouchCountMessageEnable,
                              x => x.Diagnostics.RegionVisualizationEnabled,
                              x => x.Diagnostics.DrawMode)
                .Skip(1)
                .Subscribe(_ => this.settings.Save())
                .DisposeWith(this.disposables);

            // Uses the same pattern for view mode, accent and theme, so a theme toggle saves here
            // once ToggleBase sets AppTheme.
            this.settings.WhenAnyValue(x => x.Configuration.ViewMode,
                              x => x.AccentColor,
                              x => x.AppTheme)
                .Skip(1)
                .Subscribe(_ => this.settings.Save())
                .DisposeWith(this.disposables);

            this.WhenActivated((CompositeDisposable localDisposable) => {
                // Resolved on each activation but added to the view model's long-lived disposables
                // rather than localDisposable, so it is disposed only with this view model.
                this.ShellViewModel = Locator.Current.GetService<ShellViewModel>().DisposeWith(this.disposables);
                Disposable.Create(() => { })
                          .DisposeWith(localDisposable);
            });
        }

        public ReactiveCommand<Swatch, Unit> ChangePrimary { get; private set; }
        public ReactiveCommand<Boolean, Unit> ToggleBase { get; private set; }

        public string PrimaryColor
        {
            get { return this.primaryColor; }
            set { this.RaiseAndSetIfChanged(ref this.primaryColor, value); }
        }

        public ReactiveList<Swatch> Swatches
        {
            get { return this.swatches; }
            set { this.RaiseAndSetIfChanged(ref this.swatches, value); }
        }

        private string primaryColor = "deeppurple";
        private ReactiveList<Swatch> swatches;

        public override bool ShowItem
        {
            get { return true; }
        }

        private DashboardSettings settings;
        private bool isDark;
        private DrawMode currentDrawMode;
        private List<DrawMode> drawModes;
        private readonly CompositeDisposable disposables;

        public VisualizerViewModel DiagnosticsVisualizer { get; private set; }

        public ShellViewModel ShellViewModel { get; private set; }

        public bool IsDark
        {
            get { return isDark; }
            set { this.RaiseAndSetIfChanged(ref isDark, value); }
        }

        public DrawMode CurrentDrawMode
        {
            get { return currentDrawMode; }
            set { this.RaiseAndSetIfChanged(ref currentDrawMode, value); }
        }

        public List<DrawMode> DrawModes
        {
            get { return drawModes; }
            set { this.RaiseAndSetIfChanged(ref drawModes, value); }
        }

        public ViewModelActivator Activator { get; }

        private void SetLightDark(bool isDark)
        {
            // Exactly one merged dictionary must match Skins/SelbeVioSkin.Light or .Dark.
            // SingleOrDefault throws if more than one matches.
            var skinsXaml = System.Windows.Application.Current.Resources.MergedDictionaries.Where(rd => rd.Source != null)
                                                                                            .SingleOrDefault(rd => System.Text.RegularExpressions.Regex.Match(rd.Source.OriginalString, @"(Skins\/SelbeVioSkin\.)((Light)|(Dark))").Success);

            // Thrown when no skin dictionary is merged, so a missing base theme shows up as an
            // error instead of quietly keeping the old skin.
            if (null == skinsXaml)
                throw new System.ApplicationException("Unable to find Light/Dark base theme in Application resources.");

            // When isDark is true this builds ".../SelbeVioSkin.Dark.xaml". The new Source again
            // matches the regex above, so later calls can find and replace it.
            var themeResourceSource = "pack://application:,,,/SelbeVio.Dashboard;component/src/Skins/SelbeVioSkin." + (isDark ? "Dark" : "Light") + ".xaml";

            ResourceDictionary theme = new ResourceDictionary() { Source = new System.Uri(themeResourceSource) };

            // Removing first keeps exactly one skin merged. Adding at the end gives the new skin's
            // keys priority over earlier merged dictionaries.
            Application.Current.Resources.MergedDictionaries.Remove(skinsXaml);
            Application.Current.Resources.MergedDictionaries.Add(theme);
        }

        protected override void Dispose(bool disposing)
        {
            // Ends all subscriptions and disposes the visualizer and shell view models before the
            // base class cleans up.
            this.disposables.Dispose();
            base.Dispose(disposing);
        }
    }
}
