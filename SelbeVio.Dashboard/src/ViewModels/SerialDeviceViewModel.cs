/*
 * Presents one serial port and drives its connect/disconnect cycle through a single command. Two
 * flags, PortOpen and ConnectionSuccessfull, feed a derived SerialDeviceState. The command reads
 * that state to choose between disconnecting through the device service and showing a
 * configuration dialog, then sets the flags so the state moves to Open, Successful or Failed.
 * Dialog defaults come from the dashboard settings, and accepted choices are written back and
 * saved. The derived-state subscription and the command are disposed together with the object.
 */
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Reactive;
using System.Reactive.Disposables;
using System.Text.RegularExpressions;
using ReactiveUI;
using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Resources.Services;
using SelbeVio.Services;
using Splat;

namespace SelbeVio.Dashboard.ViewModels
{
    public class SerialDeviceViewModel : ReactiveObject, IDisposable
    {
        /// <summary>
        /// PortOpen starts true and ConnectionSuccessfull false, so a new instance reports
        /// SerialDeviceState.Open until the command runs.
        /// </summary>
        public SerialDeviceViewModel()
        {
            this.portName = string.Empty;
            this.portOpen = true;
            this.portReadTimeout = 500;
            this.portWriteTimeout = 500;


            this.disposables = new System.Reactive.Disposables.CompositeDisposable();
            // The service and settings are resolved once here and captured by the command's
            // closure; the host window service is kept in a field.
            var service = Splat.Locator.Current.GetService<ISelbeVioService>();
            var dashboardSettings = Splat.Locator.Current.GetService<DashboardSettings>();
            this.hostWnd = Locator.Current.GetService<IHostWindowService>();

            // Re-evaluated whenever either flag changes; see GetPortState for the mapping.
            this.WhenAnyValue(i => i.PortOpen, i => i.ConnectionSuccessfull,(mode, connection) => GetPortState(mode,connection))
                .ToProperty(this, v => v.SerialDeviceState, out this.portState, GetPortState(this.PortOpen,this.ConnectionSuccessfull))
                .DisposeWith(this.disposables);
            

            this.ConfigureSerialPort = ReactiveCommand.CreateFromTask(async () => 
            {
                // From Successful, the command disconnects and sets PortOpen. GetPortState maps
                // that to Open even though ConnectionSuccessfull is left true.
                if (this.SerialDeviceState == SerialDeviceState.Successful)
                {
                    await service.DisconnectSerialDeviceAsync(this.PortName);
                    this.PortOpen = true;
                }
                else
                {
                    // The dialog is pre-filled with the last saved defaults. Everything that reads
                    // vm stays inside this using block because vm is disposed at its end.
                    using (var vm = new SerialPortConfigurationViewModel(
                        dashboardSettings.HomeTab.DefaultBaudRate, 
                        dashboardSettings.HomeTab.DefaultParity,
                        dashboardSettings.HomeTab.DefaultDataBits,
                        dashboardSettings.HomeTab.DefaultStopBits
                    ))
                    {
                        // The dialog has no title bar or window buttons. The inactive border and
                        // glow are white for the Dark theme and black for any other theme.
                        await hostWnd.ShowDialogAsync(
                            new HostWindowSettings { 
                                ShowIconOnTitleBar = false, 
                                ShowTitleBar = false, 
                                ShowCloseButton = false, 
                                ShowMinButton = false, 
                                ShowMaxRestoreButton = false, 
                                NonActiveBorderBrush = (dashboardSettings.AppTheme == "Dark") ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.Black, 
                                NonActiveGlowBrush = (dashboardSettings.AppTheme == "Dark") ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.Black 
                            },
                            vm);
                            
                        // Only an accepted dialog with a configuration goes on to connect. Any
                        // other outcome takes the else branch, which returns the state to Open.
                        if (vm.DialogResult && vm.Configuration != null)
                        {
                            if (!string.IsNullOrEmpty(dashboardSettings.HomeTab.PreConnectAction))
                            {
                                string action;
                                // Placeholders are filled only when both {0} and {1} are present:
                                // {0} gets the port name with shell characters removed, and {1}
                                // gets the chosen baud rate. Otherwise the setting is passed on
                                // unchanged. For example, with port name CO&M3 the {0} slot
                                // receives COM3.
                                if (dashboardSettings.HomeTab.PreConnectAction.Contains("{0}") && dashboardSettings.HomeTab.PreConnectAction.Contains("{1}"))
                                    action = string.Format(dashboardSettings.HomeTab.PreConnectAction, StripShellCharacters(this.PortName), vm.BaudRate);
                                else
                                    action = dashboardSettings.HomeTab.PreConnectAction;

                                // Start the child process.
                                Process p = new Process();
                                // The action text is passed as the arguments of cmd.exe, run in a
                                // hidden window.
                                ProcessStartInfo psi = new ProcessStartInfo
                                {
                                    WindowStyle = ProcessWindowStyle.Hidden,
                                    FileName = "cmd.exe",
                                    Arguments = action,
                                };
                                p.StartInfo = psi;
                                p.Start();
                                // Waits at most 5000 ms, then continues with configuration whether
                                // or not the process has exited; its exit code is not read.
                                p.WaitForExit(5000);
                               
                            }
                            //Configure Port
                            if (await service.ConfigureSerialDeviceAsync(new SerialPortConfiguration(this.PortName) { PortConfiguration = vm.Configuration }))
                            {
                                // PortOpen false with ConnectionSuccessfull true yields
                                // Successful; the else branch's false/false yields Failed.
                                this.PortOpen = false;
                                this.ConnectionSuccessfull = true;
                            }
                            else
                            {
                                this.PortOpen = false;
                                this.ConnectionSuccessfull = false;
                            }

                            // The dialog's choices become the new defaults and are saved whether
                            // or not the connection attempt succeeded.
                            dashboardSettings.HomeTab.DefaultBaudRate = vm.BaudRate;
                            dashboardSettings.HomeTab.DefaultParity = vm.Parity;
                            dashboardSettings.HomeTab.DefaultDataBits = vm.DataBits;
                            dashboardSettings.HomeTab.DefaultStopBits = vm.StopBits;
                            dashboardSettings.Save();
                        }
                        else
                        {
                            this.PortOpen = true;
                            this.ConnectionSuccessfull = false;
                        }
                    }
                }

            }).DisposeWith(this.disposables);
        }

        /// <summary>
        /// ConnectionSuccessfull is forced false, so the starting state is Open when OpenPort is
        /// true and Failed when it is false. Without a PortConfiguration, the port settings keep
        /// their defaults, including the 500 read and write timeouts.
        /// </summary>
        public SerialDeviceViewModel(SerialPortConfiguration configuration) : this()
        {
            this.PortName = configuration.Name;
            this.PortOpen = configuration.OpenPort;
            this.ConnectionSuccessfull = false;
            if (configuration.PortConfiguration != null)
            {
                this.PortBaud = configuration.PortConfiguration.BaudRate;
                this.PortParity = configuration.PortConfiguration.Parity;
                this.PortDataBits = configuration.PortConfiguration.DataBits;
                this.PortStopBits = configuration.PortConfiguration.StopBits;
                this.PortHandshake = configuration.PortConfiguration.Handshake;
                this.PortReadTimeout = configuration.PortConfiguration.ReadTimeout;
                this.PortWriteTimeout = configuration.PortConfiguration.WriteTimeout;
            }
        }

        /// <summary>
        /// Open wins over connected: (true, any) gives Open, (false, true) gives Successful, and
        /// (false, false) gives Failed.
        /// </summary>
        private static SerialDeviceState GetPortState(bool open, bool connected)
        {
            if (open) return SerialDeviceState.Open;
            if (!open && connected) return SerialDeviceState.Successful;
            return SerialDeviceState.Failed;
        }

        /// <summary>
        /// Removes each of &amp; | &lt; &gt; ^ " % ( ) ! from the value. A null value is treated as
        /// an empty string and yields an empty result.
        /// </summary>
        private static string StripShellCharacters(string value)
        {
            return Regex.Replace(value ?? string.Empty, @"[&|<>^""%()!]", string.Empty);
        }

        private IHostWindowService hostWnd ;

        

        private string portName;
        public string PortName
        {
            get => this.portName;
            set => this.RaiseAndSetIfChanged(ref this.portName, value);
        }

        private bool portOpen;
        public bool PortOpen
        {
            get => this.portOpen;
            set => this.RaiseAndSetIfChanged(ref this.portOpen, value);
        }

        private bool connectionSuccessfull;
        public bool ConnectionSuccessfull
        {
            get => this.connectionSuccessfull;
            set => this.RaiseAndSetIfChanged(ref this.connectionSuccessfull, value);
        }

        private ObservableAsPropertyHelper<SerialDeviceState> portState;
        public SerialDeviceState SerialDeviceState => this.portState.Value;

        private BaudRates portBaud;
        public BaudRates PortBaud
        {
            get => this.portBaud;
            set => this.RaiseAndSetIfChanged(ref this.portBaud, value);
        }

        private Parity portParity;
        public Parity PortParity
        {
            get => this.portParity;
            set => this.RaiseAndSetIfChanged(ref this.portParity, value);
        }

        private int portDataBits;
        public int PortDataBits
        {
            get => this.portDataBits;
            set => this.RaiseAndSetIfChanged(ref this.portDataBits, value);
        }

        private StopBits portStopBits;
        public StopBits PortStopBits
        {
            get => this.portStopBits;
            set => this.RaiseAndSetIfChanged(ref this.portStopBits, value);
        }

        private Handshake portHandshake;
        public Handshake PortHandshake
        {
            get => this.portHandshake;
            set => this.RaiseAndSetIfChanged(ref this.portHandshake, value);
        }

        private int portReadTimeout;
        public int PortReadTimeout
        {
            get => this.portReadTimeout;
            set => this.RaiseAndSetIfChanged(ref this.portReadTimeout, value);
        }

        private int portWriteTimeout;
        public int PortWriteTimeout
        {
            get => this.portWriteTimeout;
            set => this.RaiseAndSetIfChanged(ref this.portWriteTimeout, value);
        }


        /// <summary>
        /// Built in the parameterless constructor, so it exists for instances created by either
        /// constructor.
        /// </summary>
        public ReactiveCommand<Unit, Unit> ConfigureSerialPort { get; protected set; }


        #region IDisposable Support
        private System.Reactive.Disposables.CompositeDisposable disposables;
        private bool disposed = false; // To detect redundant calls

        /// <summary>
        /// Only an explicit Dispose releases the state subscription and the command. Repeated calls
        /// do nothing after the first.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    this.disposables.Dispose();
                }

                this.disposed = true;
            }
        }

        ~SerialDeviceViewModel()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            // Cleanup is already done, so the finalizer is skipped for this instance.
            GC.SuppressFinalize(this);
        }
        #endregion
    }

}
