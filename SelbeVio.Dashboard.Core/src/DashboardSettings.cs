using System.IO;
using System.Windows.Media;
using Newtonsoft.Json;
using ReactiveUI;
using SelbeVio.Dashboard.Resources;
using SelbeVio.Parsers;

namespace SelbeVio.Dashboard.Core
{
    /// <summary>
    /// The program's own settings, kept in DashboardSettings.json beside the program: which tabs
    /// are shown, the theme, the media folder and the defaults of each tab.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class DashboardSettings : ReactiveObject
    {
        public static readonly string FilePath = Path.Combine(AppInfo.ApplicationDirectoryPath, "DashboardSettings.json");

        private string appTheme = "Light";
        private string accentColor;
        private bool showVisualization;

        public DiagnosticsTabSettings Diagnostics { get; set; } = new DiagnosticsTabSettings();

        public ConfigurationTabSettings Configuration { get; set; } = new ConfigurationTabSettings();

        public TestTabSettings Test { get; set; } = new TestTabSettings();

        public TabSettings Upgrade { get; set; } = new TabSettings();

        public TabSettings Visualization { get; set; } = new TabSettings();

        public HomeTabSettings HomeTab { get; set; } = new HomeTabSettings();

        /// <summary>
        /// The folder of the device media (configurations and default settings).
        /// </summary>
        public string MediaFolder { get; set; } = Path.Combine(AppInfo.ApplicationDirectoryPath, "Media");

        /// <summary>
        /// The tab the shell starts on: Home, Configuration, Test, Upgrade or Diagnostics.
        /// </summary>
        public string FirstView { get; set; } = "Diagnostics";

        /// <summary>
        /// "Light" or "Dark".
        /// </summary>
        public string AppTheme
        {
            get => appTheme;
            set => this.RaiseAndSetIfChanged(ref appTheme, value);
        }

        /// <summary>
        /// The name of the colour swatch the program is drawn in; none keeps the default.
        /// </summary>
        public string AccentColor
        {
            get => accentColor;
            set => this.RaiseAndSetIfChanged(ref accentColor, value);
        }

        public bool LEDExportLogging { get; set; }

        public bool OutputLogDebugFiles { get; set; }

        public string GoodLEDColor { get; set; } = "#FF4CAF50";

        public string NeutralLEDColor { get; set; } = "#FFFFC107";

        public string BadLEDColor { get; set; } = "#FFF44336";

        public string SelectedLEDColor { get; set; } = "#FF2196F3";

        /// <summary>
        /// Whether the Visualization tab shows live data; not kept in the file.
        /// </summary>
        [JsonIgnore]
        public bool ShowVisualization
        {
            get => showVisualization;
            set => this.RaiseAndSetIfChanged(ref showVisualization, value);
        }

        [JsonIgnore]
        public Brush GoodLEDColorBrush => CreateBrush(GoodLEDColor);

        [JsonIgnore]
        public Brush NeutralLEDColorBrush => CreateBrush(NeutralLEDColor);

        [JsonIgnore]
        public Brush BadLEDColorBrush => CreateBrush(BadLEDColor);

        [JsonIgnore]
        public Brush SelectedLEDColorBrush => CreateBrush(SelectedLEDColor);

        private static Brush CreateBrush(string color)
        {
            var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// Writes the settings to DashboardSettings.json.
        /// </summary>
        public void Save()
        {
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(this, Formatting.Indented));
        }
    }

    [JsonObject(MemberSerialization.OptOut)]
    public class TabSettings : ReactiveObject
    {
        private bool enabled = true;

        public bool Enabled
        {
            get => enabled;
            set => this.RaiseAndSetIfChanged(ref enabled, value);
        }
    }

    public class DiagnosticsTabSettings : TabSettings
    {
        private DrawMode drawMode = DrawMode.Absolute;
        private bool drawingModeColorEnable;
        private bool drawingThicknessEnable;
        private bool touchCountMessageEnable;
        private bool regionVisualizationEnabled;

        /// <summary>
        /// How the visualizer draws touches.
        /// </summary>
        public DrawMode DrawMode
        {
            get => drawMode;
            set => this.RaiseAndSetIfChanged(ref drawMode, value);
        }

        public bool DrawingModeColorEnable
        {
            get => drawingModeColorEnable;
            set => this.RaiseAndSetIfChanged(ref drawingModeColorEnable, value);
        }

        public bool DrawingThicknessEnable
        {
            get => drawingThicknessEnable;
            set => this.RaiseAndSetIfChanged(ref drawingThicknessEnable, value);
        }

        public bool TouchCountMessageEnable
        {
            get => touchCountMessageEnable;
            set => this.RaiseAndSetIfChanged(ref touchCountMessageEnable, value);
        }

        public bool RegionVisualizationEnabled
        {
            get => regionVisualizationEnabled;
            set => this.RaiseAndSetIfChanged(ref regionVisualizationEnabled, value);
        }
    }

    public class ConfigurationTabSettings : TabSettings
    {
        private ConfigurationViewMode viewMode = ConfigurationViewMode.Advanced;

        public ConfigurationViewMode ViewMode
        {
            get => viewMode;
            set => this.RaiseAndSetIfChanged(ref viewMode, value);
        }

        /// <summary>
        /// Whether the peek and poke memory pages are listed.
        /// </summary>
        public bool ShowPeekPokeSettings { get; set; }
    }

    public class TestTabSettings : TabSettings
    {
        /// <summary>
        /// The time a device test may take, in seconds.
        /// </summary>
        public int TimeoutSeconds { get; set; } = 120;

        /// <summary>
        /// How many failed checks the visibility test still passes with.
        /// </summary>
        public int AllowedWarnings { get; set; }
    }

    public class HomeTabSettings : TabSettings
    {
        public uint DefaultBaudRate { get; set; } = 115200;

        public System.IO.Ports.Parity DefaultParity { get; set; } = System.IO.Ports.Parity.None;

        public DataBits DefaultDataBits { get; set; } = DataBits.Eight;

        public System.IO.Ports.StopBits DefaultStopBits { get; set; } = System.IO.Ports.StopBits.One;

        /// <summary>
        /// A shell command run before a serial port is opened; {0} is the port name and {1} the
        /// baud rate.
        /// </summary>
        public string PreConnectAction { get; set; } = string.Empty;
    }

    /// <summary>
    /// The content of DashboardSettings.json; a new one holds the defaults.
    /// </summary>
    public class RootObject : DashboardSettings
    {
    }

    public static class DashboardSettingsExtensions
    {
        /// <summary>
        /// Reads DashboardSettings.json, when there is one, into the settings; values the file does
        /// not hold keep their defaults.
        /// </summary>
        public static void Update(this DashboardSettings settings)
        {
            if (File.Exists(DashboardSettings.FilePath))
                JsonConvert.PopulateObject(File.ReadAllText(DashboardSettings.FilePath), settings);
        }
    }
}
