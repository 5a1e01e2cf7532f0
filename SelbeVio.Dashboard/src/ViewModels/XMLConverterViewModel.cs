/*
 * Loads a comma-separated file picked in an open-file dialog into rows of string fields. A second
 * command builds a device media configuration of sensor bars, cameras and LEDs from those rows and
 * writes it as XML to a path picked in a save dialog. Both commands run their dialog and work
 * through UIThreadHelper.RunAsync and report the outcome through bindable message properties.
 * ParsedCSVData is the state the two commands share: loading fills it, and converting reads the
 * rows the last successful load left there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using ReactiveUI;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Resources;
using SelbeVio.Dashboard.Resources.Helpers;
using SelbeVio.Dashboard.Resources.Services;
using Splat;

namespace SelbeVio.Dashboard.ViewModels
{
    /// <summary>
    ///     Defines the <see cref="XMLConverterViewModel" />
    /// </summary>
    public class XMLConverterViewModel : HostWindowViewModel, ISupportsActivation
    {
        /// <summary>
        ///     Defines the commonDialog
        /// </summary>
        private ICommonDialogService commonDialog;

        /// <summary>
        ///     Defines the csvLoadMessage
        /// </summary>
        private string csvLoadMessage;

        /// <summary>
        ///     Defines the csvFileLoaded
        /// </summary>
        private bool csvFileLoaded;

        /// <summary>
        ///     Defines the csvConvertSuccess
        /// </summary>
        private string csvConvertSuccess;




        /// <summary>
        ///     Defines the disposables
        /// </summary>
        private readonly CompositeDisposable disposables;

        /// <summary>
        ///     Initializes a new instance of the <see cref="XMLConverterViewModel" /> class.
        /// </summary>
        public XMLConverterViewModel()
        {
            Activator = new ViewModelActivator();

            disposables = new CompositeDisposable();

            // No earlier code assigns commonDialog, so it is still null here and the service
            // always comes from the Splat locator.
            commonDialog = commonDialog ?? Locator.Current.GetService<ICommonDialogService>();

            // Until a command runs, the view shows that no file is loaded and an empty conversion
            // message.
            csvFileLoaded = false;

            csvLoadMessage = Translations.NoCSVFileLoaded;

            csvConvertSuccess = string.Empty;

            // Both commands and the results of their later runs are added to the composite, so
            // Dispose releases them together.
            LoadCSVFile = ReactiveCommand.CreateFromTask(async () => { await this.LoadCSVFileCommand(); }).DisposeWith(disposables);

            ConvertToXML = ReactiveCommand.CreateFromTask(async() => { await this.ConvertToXMLCommand(); }).DisposeWith(disposables);

            // Activation registers only an empty disposable, so this view model does no
            // per-activation work.
            this.WhenActivated(localDisposable =>
            {
                Disposable.Create(() =>
                {
                }).DisposeWith(localDisposable);
            });







        }

        /// <summary>
        ///     The LoadCSVFileCommand
        /// </summary>
        /// <returns><see cref="Task" /></returns>
        private async Task LoadCSVFileCommand()
        {
            await UIThreadHelper.RunAsync(async () =>
            {
                var result = await commonDialog.ShowOpenFileDialogAsync(Translations.LoadCSVFile, "csv file(.csv)|*.csv", AppInfo.ApplicationDirectoryPath);

                if (result.Success)
                {
                    // A new list replaces the earlier rows, so loading a second file discards the
                    // first one instead of adding to it.
                    ParsedCSVData = new List<string[]>();

                    string line;

                    StreamReader file = new StreamReader(result.FilePath);

                    while ((line = file.ReadLine()) != null)
                    {
                        // Each line is trimmed and split on every comma. For example,
                        // "A,0,1,2,true,10,5,20" gives eight fields, which the conversion reads by
                        // position.
                        ParsedCSVData.Add(line.Trim().Split(','));
                    }

                    file.Close();

                    CSVFileLoaded = true;

                    // The message is the file name alone, without its folder, followed by the
                    // translated "loaded" text.
                    CSVLoadMessage = Path.GetFileName(result.FilePath) + " " + Translations.Loaded;
                }
                else
                {
                    // A cancelled dialog clears the flag but leaves ParsedCSVData as the previous
                    // load set it.
                    CSVFileLoaded = false;

                    CSVLoadMessage = Translations.NoCSVFileLoaded;
                }


            }).DisposeWith(disposables);
        }

        /// <summary>
        ///     The ConvertToXMLCommand
        /// </summary>
        /// <returns><see cref="Task"/></returns>
        private async Task ConvertToXMLCommand()
        {

            await UIThreadHelper.RunAsync(async () =>
            {
                var result = await commonDialog.ShowSaveFileDialogAsync(Translations.ConvertToXML, "xml file(.xml)|*.xml", AppInfo.ApplicationDirectoryPath);

                if (result.Success)
                {
                    // The configuration is built from the loaded rows before writing, and the
                    // helper's Successful flag picks the message.
                    var write = await XmlHelper.WriteToFileAsync(result.FilePath, ConvertCSVtoMediaConfiguration());

                    CSVConvertSuccess = write.Successful ? Translations.CSVConvertSuccess : Translations.CSVConvertFailed;
                }
                else
                {
                    // Cancelling the save dialog reports the same text as a failed write.
                    CSVConvertSuccess = Translations.CSVConvertFailed;
                }

            }).DisposeWith(disposables);

            
        }

        /// <summary>
        ///     The ConvertCSVtoMediaConfiguration
        /// </summary>
        /// <returns><see cref="SelbeVio.Models.DeviceMediaConfiguration"/></returns>
        private SelbeVio.Models.DeviceMediaConfiguration ConvertCSVtoMediaConfiguration()
        {
            // Dimensions come from the last row, which must hold the highest indices. For example,
            // a last row with bar 1, camera 7 and LED 15 gives max_leds 15, bars 2 and cams
            // (7+1)/2 = 4.
            int max_leds = Convert.ToInt16(ParsedCSVData[ParsedCSVData.Count - 1][3]);

            int bars = Convert.ToInt16(ParsedCSVData[ParsedCSVData.Count - 1][1]) + 1;

            int cams = (Convert.ToInt16(ParsedCSVData[ParsedCSVData.Count - 1][2]) + 1) / bars;

            // The configuration type is the first field of the first row.
            SelbeVio.Models.DeviceMediaConfiguration temp = new SelbeVio.Models.DeviceMediaConfiguration
            {
                Type = ParsedCSVData[0][0],

                CamerasPerSensorBar = cams,

                SensorBars = new List<SensorBar>()

            };

            for (int i = 0; i < ParsedCSVData.Count; i++)
            {
                // Column 1 is the bar, column 2 the camera index counted across all bars, and
                // column 3 the LED. Convert.ToInt16 throws on text that is not a number or is
                // outside the short range.
                int barIndex = Convert.ToInt16(ParsedCSVData[i][1]);
                int camIndex = Convert.ToInt16(ParsedCSVData[i][2]);
                int ledIndex = Convert.ToInt16(ParsedCSVData[i][3]);

                bool isActive;

                // Any value Convert.ToBoolean rejects, such as "1" or "yes", reaches the catch and
                // becomes false unless it equals "True" ignoring case.
                try
                {
                     isActive = Convert.ToBoolean(ParsedCSVData[i][4]);
                }
                catch
                {
                    if (String.Equals(ParsedCSVData[i][4], "True", StringComparison.OrdinalIgnoreCase))
                    {
                        isActive = true;
                    }
                    else
                    {
                        isActive = false;
                    }
                }

                // Columns 5 to 7 hold the LED's x value and its min and max.
                int x = Convert.ToInt16(ParsedCSVData[i][5]);
                int min = Convert.ToInt16(ParsedCSVData[i][6]);
                int max = Convert.ToInt16(ParsedCSVData[i][7]);

                // A bar is appended at the end of the list, and the lookups below use barIndex as
                // the list position. For this to match, rows must introduce bars in ascending
                // order starting at 0 with no gaps.
                if (temp.SensorBars.Count-1 < barIndex)
                {
                    temp.SensorBars.Add(new SensorBar(barIndex));
                }

                // Subtracting barIndex*cams turns the global camera index into a position within
                // the bar, e.g. camera 6 on bar 1 with cams 4 gives 2. The camera itself keeps the
                // global index.
                if (temp.SensorBars[barIndex].Cameras.Count-1 < camIndex-barIndex*cams)
                {
                    temp.SensorBars[barIndex].Cameras.Add(new SelbeVio.Models.Camera(camIndex, max_leds));
                }

                // Each LED index is added only once, so a later row repeating the same bar, camera
                // and LED is ignored.
                if (temp.SensorBars[barIndex].Cameras[camIndex-barIndex*cams].Leds.Count-1 < ledIndex)
                {
                    temp.SensorBars[barIndex].Cameras[camIndex-barIndex*cams].Leds.Add(new Led(ledIndex, x, isActive));

                    // Min and Max are set through position ledIndex, which is the LED just added
                    // only when LEDs appear in order from 0.
                    temp.SensorBars[barIndex].Cameras[camIndex-barIndex*cams].Leds[ledIndex].Min = min;
                    temp.SensorBars[barIndex].Cameras[camIndex-barIndex*cams].Leds[ledIndex].Max = max;
                }
            }

            return temp;
        }





        /// <summary>
        ///     Gets the Activator
        /// </summary>
        public ViewModelActivator Activator { get; }

        /// <summary>
        ///     Gets or sets the CSVLoadMessage
        /// </summary>
        public string CSVLoadMessage
        {
            get => csvLoadMessage;
            set => this.RaiseAndSetIfChanged(ref csvLoadMessage, value);
        }

        /// <summary>
        ///     Gets or sets a value indicating whether CSVFileLoaded
        /// </summary>
        public bool CSVFileLoaded
        {
            get => csvFileLoaded;
            set => this.RaiseAndSetIfChanged(ref csvFileLoaded, value);
        }

        /// <summary>
        ///     Gets or sets the CSVConvertSuccess
        /// </summary>
        public string CSVConvertSuccess
        {
            get => csvConvertSuccess;
            set => this.RaiseAndSetIfChanged(ref csvConvertSuccess, value);
        }

        /// <summary>
        ///     Gets the ParsedCSVData
        /// </summary>
        public List<String[]> ParsedCSVData { get; private set; }





        /// <summary>
        ///     Gets the LoadCSVFile
        /// </summary>
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> LoadCSVFile { get; }

        /// <summary>
        ///     Gets the ConvertToXML
        /// </summary>
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ConvertToXML { get; }


        /// <summary>
        ///     The Dispose
        /// </summary>
        /// <param name="disposing">The disposing<see cref="bool"/></param>
        protected override void Dispose(bool disposing)
        {
            // The commands held in the composite are released before the base class disposes.
            disposables.Dispose();

            base.Dispose(disposing);
        }
    }
}
