/*
 * Builds and sends a crash report for the running application. Machine, product and timestamp
 * details are gathered when the view model is created, and exception details arrive later through
 * an observable that is handled on the main-thread scheduler. On request it rereads the log file,
 * emails a plain-text report with an indented JSON attachment through SendGrid, and then shows a
 * success or failure message box. The three commands are collected in one CompositeDisposable,
 * while the exception subscription is held separately so either close command can end it before
 * closing the window or shutting the application down.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;

using Newtonsoft.Json;

using SendGrid;
using SendGrid.Helpers.Mail;

using ReactiveUI;

using Splat;

using WPFLocalizeExtension.Engine;
using WPFLocalizeExtension.Extensions;

using SelbeVio.Dashboard.Resources.Helpers;
using SelbeVio.Dashboard.Resources.Services;

namespace SelbeVio.Dashboard.Resources.ViewModels
{
    /// <summary>
    /// Properties raise change notifications through RaiseAndSetIfChanged; Report is the single
    /// object that ProcessException, UpdateData and ProcessSendReport all read or modify.
    /// </summary>
    public class CrashReportViewModel : ReactiveObject, IEnableLogger, IDisposable
    {
        /// <summary>
        /// Passed to each SendGridClient created in ProcessSendReport.
        /// </summary>
        private const string apiKey = "YOUR_SENDGRID_API_KEY";

        /// <summary>
        /// Makes Dispose(bool) run its cleanup at most once, whether reached from Dispose or the
        /// finalizer.
        /// </summary>
        private bool disposed = false;
        private string appHasStoppedWorking;
        private string toHelpUsDiagnose;
        private string productName;
        private CrashReportEmail email;
        private CrashReportData report;
        private string logFile;
        /// <summary>
        /// Kept apart from disposables so the close commands can stop exception delivery without
        /// disposing the commands that are still running; nulled after disposal so later calls skip
        /// it.
        /// </summary>
        private IDisposable exceptionDisp;
        /// <summary>
        /// Holds the three commands created in the constructor.
        /// </summary>
        private CompositeDisposable disposables = new CompositeDisposable();
        /// <summary>
        /// Starts as Window; ProcessException can only raise it to Application and nothing here
        /// lowers it again.
        /// </summary>
        private CrashReportCloseType closeType = CrashReportCloseType.Window;

        /// <summary>
        /// Passes no exception stream, a fixed sender, recipient and subject, and a bare log file
        /// name that File.Exists resolves against the current directory.
        /// </summary>
        [Obsolete("For designer use only")]
        public CrashReportViewModel()
            : this(null,
                  new CrashReportEmail
                  {
                      From = new CrashReportEmailAddress("crashinfo@vendor.example", "SelbeVio Dashboard"),
                      To = new CrashReportEmailAddress("techsupport@vendor.example", "Vendor Technical Support"),
                      Subject = "Error Report"
                  },
                  "log.txt")
        {
        }

        /// <summary>
        /// Order matters: email must be stored before ToHelpUsDiagnose reads Email.To.Description,
        /// and Report must exist before the subscription can deliver exceptions into
        /// Report.Exceptions.
        /// </summary>
        public CrashReportViewModel(IObservable<CrashReportParameters> exceptionObs, CrashReportEmail email,
            string logFile)
        {
            this.email = email;
            this.logFile = logFile;

            // Uses the file name of the entry assembly, so an entry assembly at
            // C:\app\Dashboard.exe gives "Dashboard.exe".
            this.productName = Path.GetFileName(Assembly.GetEntryAssembly().Location);
            AppHasStoppedWorking = GetLocalizedText("AppHasStoppedWorking", ProductName);
            ToHelpUsDiagnose = GetLocalizedText("ToHelpUsDiagnose", Email.To.Description);

            // Captured once here, so the report's timestamp and machine data describe construction
            // time, not send time.
            this.report = CreateCrashReportData();

            SendReport = ReactiveCommand.CreateFromTask(
                async () => { await ProcessSendReport(); }).DisposeWith(disposables);

            CloseWindow = ReactiveCommand.CreateFromTask<Window>(
                async (Window w) => { await ProcessCloseWindow(w); }).DisposeWith(disposables);

            CloseApplication = ReactiveCommand.CreateFromTask(
                async () => { await ProcessCloseApplication(); }).DisposeWith(disposables);

            // ObserveOn moves ProcessException onto the main-thread scheduler, so
            // Report.Exceptions and CloseType change on the UI thread.
            this.exceptionDisp = exceptionObs.ObserveOn(RxApp.MainThreadScheduler).Subscribe(
                (CrashReportParameters e) => { ProcessException(e); });
        }

        public string AppHasStoppedWorking
        {
            get => this.appHasStoppedWorking;
            set => this.RaiseAndSetIfChanged(ref this.appHasStoppedWorking, value);
        }

        public string ToHelpUsDiagnose
        {
            get => this.toHelpUsDiagnose;
            set => this.RaiseAndSetIfChanged(ref this.toHelpUsDiagnose, value);
        }

        public string ProductName
        {
            get => this.productName;
            set => this.RaiseAndSetIfChanged(ref this.productName, value);
        }

        public CrashReportData Report
        {
            get => this.report;
            set => this.RaiseAndSetIfChanged(ref this.report, value);
        }

        public CrashReportEmail Email
        {
            get => this.email;
            set => this.RaiseAndSetIfChanged(ref this.email, value);
        }

        public CrashReportCloseType CloseType
        {
            get => this.closeType;
            set => this.RaiseAndSetIfChanged(ref this.closeType, value);
        }

        public string LogFile
        {
            get => this.logFile;
            set => this.RaiseAndSetIfChanged(ref this.logFile, value);
        }

        public ReactiveCommand<Unit, Unit> SendReport { get; private set; }

        public ReactiveCommand<Window, Unit> CloseWindow { get; private set; }

        public ReactiveCommand<Unit, Unit> CloseApplication { get; private set; }

        /// <summary>
        /// The whole send runs on a thread-pool task; any exception inside the try becomes a
        /// failure, and success requires an HTTP 202 Accepted response.
        /// </summary>
        private async Task ProcessSendReport()
        {
            await Task.Run(async () => {
                bool success = false;
                try
                {
                    // Log entries are rebuilt on every send, so a second send picks up lines
                    // written since the first; when CreateCrashLogData returns null, LogEntries
                    // stays null and the attachment omits it because nulls are ignored.
                    Report.LogEntries?.Clear();
                    Report.LogEntries = CreateCrashLogData(this.LogFile);

                    var client = new SendGridClient(apiKey);
                    var from = new EmailAddress(this.Email.From.Address, this.Email.From.Address);
                    var to = new EmailAddress(this.Email.To.Address, this.Email.To.Address);
                    var subject = this.Email.Subject;
                    // Report.ToString becomes the plain-text body; the HTML content is an empty
                    // string.
                    var plainTextContent = Report.ToString();

                    var msg = MailHelper.CreateSingleEmail(from, to, subject, String.Empty, plainTextContent);

                    // The attachment content is the base64 text produced by ConvertToAttachment.
                    msg.AddAttachment("crashinfo.json", ConvertToAttachment(Report));

                    var response = await client.SendEmailAsync(msg);
                    success = response.StatusCode == System.Net.HttpStatusCode.Accepted;
                }
                catch (Exception)
                {
                    success = false;
                }

                // Resolved after the try so a message is shown in both outcomes, each naming the
                // recipient address.
                var msgSvc = Locator.Current.GetService<IStandardMessageBoxService>();
                if (success)
                {
                    await msgSvc.ShowMessageBoxAsync(GetLocalizedText("SendSuccess", this.Email.To.Address), StandardMessageBoxButton.OK, StandardMessageBoxImage.Information);
                }
                else
                {
                    await msgSvc.ShowMessageBoxAsync(GetLocalizedText("SendFailed", this.Email.To.Address), StandardMessageBoxButton.OK, StandardMessageBoxImage.Error);
                }
            });
        }

        /// <summary>
        /// Looks up "SelbeVio.Dashboard.Resources:Translations:" plus the key in the current
        /// culture, then formats it with args. For example, "AppHasStoppedWorking" gets the product
        /// name as {0}.
        /// </summary>
        private static string GetLocalizedText(string res, params object[] args)
        {
            return string.Format(LocExtension.GetLocalizedValue<string>(@"SelbeVio.Dashboard.Resources:Translations:" + res,
                LocalizeDictionary.CurrentCulture, (IValueConverter)null, null), args);
        }

        /// <summary>
        /// Ends the exception subscription before closing, so no further exceptions are added to a
        /// report whose window is gone; the work runs through UIThreadHelper because the window is
        /// closed from that call.
        /// </summary>
        private async Task ProcessCloseWindow(Window window)
        {
            await UIThreadHelper.RunAsync(() => {
                this.exceptionDisp?.Dispose();
                this.exceptionDisp = null;

                window.Close();
            });
        }

        /// <summary>
        /// Same sequence as ProcessCloseWindow, but shuts the whole application down instead of
        /// closing one window.
        /// </summary>
        private async Task ProcessCloseApplication()
        {
            await UIThreadHelper.RunAsync(() => {
                this.exceptionDisp?.Dispose();
                this.exceptionDisp = null;

                Application.Current.Shutdown();
            });
        }

        /// <summary>
        /// Adds every entry that ExceptionHelper.GetExceptionInfo yields for the exception, and
        /// only ever raises CloseType to Application.
        /// </summary>
        private void ProcessException(CrashReportParameters param)
        {
            foreach (var p in ExceptionHelper.GetExceptionInfo<CrashReportExceptionData>(param.Exception))
            {
                Report.Exceptions.Add(p);
            }

            if (param.CloseType == CrashReportCloseType.Application)
            {
                CloseType = CrashReportCloseType.Application;
            }
        }

        /// <summary>
        /// Unlike the subscription path this does not switch schedulers, so entries are added on
        /// whatever thread calls it; a null argument throws from the foreach.
        /// </summary>
        public void UpdateData(IEnumerable<CrashReportExceptionData> exception)
        {
            foreach (var p in exception)
            {
                Report.Exceptions.Add(p);
            }
        }

        /// <summary>
        /// Product is null when Assembly.GetEntryAssembly returns null, because
        /// CreateCrashProductData returns null for a null assembly.
        /// </summary>
        public static CrashReportData CreateCrashReportData()
        {
            CrashReportData data = new CrashReportData
            {
                Contact = CreateCrashContactData(),
                Computer = CreateCrashComputerData(),
                Product = CreateCrashProductData(Assembly.GetEntryAssembly()),
                Exceptions = new ObservableCollection<CrashReportExceptionData>()
            };
            return data;
        }

        private static CrashReportContactData CreateCrashContactData()
        {
            CrashReportContactData data = new CrashReportContactData
            {
                Timestamp = DateTime.UtcNow
            };
            return data;
        }

        /// <summary>
        /// All values come from Environment; Version is the runtime version, not the product
        /// version.
        /// </summary>
        private static CrashReportComputerData CreateCrashComputerData()
        {
            CrashReportComputerData data = new CrashReportComputerData
            {
                OSVersion = Environment.OSVersion.ToString(),
                Is64Bit = Environment.Is64BitOperatingSystem,
                MachineName = Environment.MachineName,
                UserDomainName = Environment.UserDomainName,
                UserName = Environment.UserName,
                Version = Environment.Version.ToString()
            };
            return data;
        }

        private static CrashReportProductData CreateCrashProductData(Assembly assembly)
        {
            if (assembly == null) return null;

            AssemblyName assemblyName = assembly.GetName();
            FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(assembly.Location);

            PortableExecutableKinds exeKind;
            ImageFileMachine machine;
            assembly.ManifestModule.GetPEKind(out exeKind, out machine);

            CrashExecutableType exeType;
            // Only the exact ILOnly flag means AnyCPU; any PE32Plus flag means x64; anything else
            // is x86, so ILOnly combined with Required32Bit maps to x86.
            if (exeKind == PortableExecutableKinds.ILOnly)
                exeType = CrashExecutableType.AnyCPU;
            else if ((exeKind & PortableExecutableKinds.PE32Plus) == PortableExecutableKinds.PE32Plus)
                exeType = CrashExecutableType.x64;
            else
                exeType = CrashExecutableType.x86;       

            // Each attribute is optional; a missing one becomes an empty string in the product
            // data.
            var title = assembly.GetCustomAttribute<AssemblyTitleAttribute>();
            var description = assembly.GetCustomAttribute<AssemblyDescriptionAttribute>();
            var company = assembly.GetCustomAttribute<AssemblyCompanyAttribute>();
            var product = assembly.GetCustomAttribute<AssemblyProductAttribute>();

            CrashReportProductData data = new CrashReportProductData
            {
                Name = assemblyName.Name,
                ExeType = exeType,
                AssemblyVersion = assemblyName.Version.ToString(),
                ProductVersion = fileVersion.ProductVersion.ToString(),
                FileVersion = fileVersion.FileVersion.ToString(),
                Location = assembly.Location ?? String.Empty,
                Title = title?.Title ?? string.Empty,
                Description = description?.Description ?? string.Empty,
                Company = company?.Company ?? string.Empty,
                Product = product?.Product ?? string.Empty
            };
            return data;
        }

        /// <summary>
        /// Returns null for a blank path, a missing file or any read error; otherwise returns the
        /// entries from the most recent startup onward, with lines before the first parsable line
        /// dropped.
        /// </summary>
        private static ObservableCollection<CrashReportLogData> CreateCrashLogData(string logFile)
        {
            if (string.IsNullOrWhiteSpace(logFile)) return null;

            if (!File.Exists(logFile)) return null;

            ObservableCollection<CrashReportLogData> data =
                new ObservableCollection<CrashReportLogData>();

            try
            {
                using (var fs = new FileStream(logFile, FileMode.Open, FileAccess.Read))
                using (var sr = new StreamReader(fs))
                {
                    CrashReportLogData currEntry = null;
                    string currLine = string.Empty;

                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        DateTime timestamp;
                        LogLevel logLevel;
                        string message;
                        if (ParseLogLine(line, out timestamp, out logLevel, out message))
                        {
                            // A message containing " is starting..." discards everything collected
                            // so far, so a log holding two runs keeps only the second run,
                            // starting with its startup line.
                            if (message.Contains(" is starting..."))
                                data.Clear();

                            // currLine keeps the raw text of the current entry so continuation
                            // lines can be appended and the Message array rebuilt from the whole
                            // text.
                            currLine = message ?? string.Empty;
                            currEntry = new CrashReportLogData
                            {
                                Timestamp = timestamp,
                                LogLevel = logLevel,
                                Message = ConvertStringTrace(currLine)
                            };
                            data.Add(currEntry);
                        }
                        else if (currEntry != null)
                        {
                            // A line that does not parse, such as a stack-trace frame, is treated
                            // as a continuation of the previous entry.
                            currLine += Environment.NewLine;
                            currLine += line;

                            currEntry.Message = ConvertStringTrace(currLine);
                        }
                    }
                }
                return data;
            }
            catch(Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Expects "time|Level|message": the text before the first '|' must parse as a DateTime,
        /// the text between the first two as a LogLevel name, and the rest, which may contain more
        /// '|', is the message.
        /// </summary>
        private static bool ParseLogLine(string line, out DateTime timestamp, out LogLevel logLevel, out string message)
        {
            if (!string.IsNullOrWhiteSpace(line))
            {
                int index1 = line.IndexOf('|');
                if (index1 >= 0)
                {
                    int index2 = line.IndexOf('|', index1 + 1);
                    if (index2 >= 0)
                    {
                        if (DateTime.TryParse(line.Substring(0, index1), out timestamp))
                        {
                            if (Enum.TryParse<LogLevel>(line.Substring(index1 + 1, index2 - index1 - 1), out logLevel))
                            {
                                string strMessage = line.Substring(index2 + 1);
                                // Strips the six-character "App:  " prefix, two spaces included,
                                // so "App:  Loaded" becomes "Loaded".
                                if (strMessage.StartsWith("App:  "))
                                    strMessage = strMessage.Substring(6);
                                message = strMessage;
                                return true;
                            }
                        }
                    }
                }
            }
            // The out parameters must be assigned on the failure path; these defaults are never
            // used because callers check the return value.
            timestamp = default(DateTime);
            logLevel = LogLevel.Debug;
            message = string.Empty;
            return false;
        }

        /// <summary>
        /// Splits on CR and LF separately and drops empty entries, so "a\r\nb" gives ["a", "b"] and
        /// blank lines disappear; null gives an empty array.
        /// </summary>
        private static string[] ConvertStringTrace(string value)
        {
            if (value != null)
                return value.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            return new string[] { };
        }

        /// <summary>
        /// Serializes to indented UTF-8 JSON with null properties omitted, then base64-encodes the
        /// bytes as the attachment content; any failure returns null.
        /// </summary>
        private static string ConvertToAttachment(CrashReportData data)
        {
            try
            {
                using (var ms = new MemoryStream())
                {
                    using (var sw = new StreamWriter(ms, Encoding.UTF8))
                    using (var jw = new JsonTextWriter(sw))
                    {
                        var ser = JsonSerializer.Create(new JsonSerializerSettings {
                            NullValueHandling = NullValueHandling.Ignore,
                            Formatting = Formatting.Indented
                        });
                        ser.Serialize(jw, data);
                    }

                    // Read only after the inner using blocks have closed the writers, which
                    // flushes their buffered text into the stream; MemoryStream.ToArray still
                    // works after the stream is closed.
                    var bytes = ms.ToArray();
                    string str = Convert.ToBase64String(bytes);
                    return str;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Managed resources are released only when disposing is true; the finalizer path passes
        /// false and only sets the flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if(!this.disposed)
            {
                if(disposing)
                {
                    this.exceptionDisp?.Dispose();
                    this.exceptionDisp = null;

                    this.disposables.Dispose();
                }
                this.disposed = true;
            }
        }

        /// <summary>
        /// Runs only if Dispose was never called, since Dispose suppresses finalization.
        /// </summary>
        ~CrashReportViewModel()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // The subscription and commands are already disposed, so the finalizer has nothing
            // left to do.
            GC.SuppressFinalize(this);
        }
    }
}
