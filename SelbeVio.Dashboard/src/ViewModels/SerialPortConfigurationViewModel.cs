/*
 * Backs a dialog for choosing serial port settings. It starts from 115200 baud, no parity, eight
 * data bits and one stop bit unless other values are passed in, and the selectable baud rates come
 * from the BaudRates enum. SetCommand turns the current selections into a new PortConfiguration,
 * mapping this dialog's own Parity, StopBits and DataBits values case by case onto System.IO.Ports
 * values and a bit count. It then raises the close request. CancelCommand clears Configuration
 * instead, so the two outcomes differ in DialogResult and in whether Configuration is null.
 */
using ReactiveUI;
using SelbeVio.Dashboard.Resources.Services;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.IO.Ports;

namespace SelbeVio.Dashboard.ViewModels
{
    public class SerialPortConfigurationViewModel : HostWindowViewModel
    {
        private readonly CompositeDisposable disposables = new CompositeDisposable();
        private bool disposed;

        /// <summary>
        /// Both timeouts have private setters and no other assignment here, so SetCommand always
        /// copies 500.
        /// </summary>
        public int ReadTimeout { get; private set; } = 500;
        public int WriteTimeout { get; private set; } = 500;

        public SerialPortConfigurationViewModel(
            uint baudRate = 115200u,
            Parity parity = Parity.None,
            DataBits dataBits = DataBits.Eight,
            StopBits stopBits = StopBits.One)
        {
            BaudRate = baudRate;
            Parity = parity;
            DataBits = dataBits;
            StopBits = stopBits;
            SupportedBaudRates = new ReactiveList<uint>();
            // Each BaudRates member is added as its numeric value, in the order Enum.GetValues
            // returns them, which is sorted by value.
            foreach (uint item in Enum.GetValues(typeof(BaudRates)))
            {
                SupportedBaudRates.Add(item);
            }

            SetCommand = ReactiveCommand.Create(() =>
            {
                DialogResult = true;
                // A fresh object is built on each run, so a Configuration handed out earlier is
                // not changed.
                Configuration = new PortConfiguration()
                {
                    BaudRate = (BaudRates)BaudRate
                };

                // A value with no matching case in these switches leaves that member as the new
                // PortConfiguration initialised it.
                switch (Parity)
                {
                    case Parity.None:
                        Configuration.Parity = System.IO.Ports.Parity.None;
                        break;

                    case Parity.Odd:
                        Configuration.Parity = System.IO.Ports.Parity.Odd;
                        break;

                    case Parity.Even:
                        Configuration.Parity = System.IO.Ports.Parity.Even;
                        break;
                }

                switch (StopBits)
                {
                    case StopBits.One:
                        Configuration.StopBits = System.IO.Ports.StopBits.One;
                        break;

                    case StopBits.Two:
                        Configuration.StopBits = System.IO.Ports.StopBits.Two;
                        break;
                }

                switch (DataBits)
                {
                    case DataBits.Seven:
                        // The data-bit choice becomes a plain count: Seven gives 7 and Eight gives
                        // 8.
                        Configuration.DataBits = 7;
                        break;

                    case DataBits.Eight:
                        Configuration.DataBits = 8;
                        break;
                }

                // Nothing in this class assigns Handshake, so its default value is what gets
                // copied.
                Configuration.Handshake = Handshake;
                Configuration.ReadTimeout = this.ReadTimeout;
                Configuration.WriteTimeout = this.WriteTimeout;
                // The close request is raised last, after every member of Configuration has been
                // filled.
                RaiseCloseRequest();
            }).DisposeWith(disposables);

            CancelCommand = ReactiveCommand.Create(() =>
            {
                DialogResult = false;
                Configuration = null;
                RaiseCloseRequest();
            }).DisposeWith(disposables);
        }

        /// <summary>
        /// Both commands set this without raising a change notification.
        /// </summary>
        public bool DialogResult { get; private set; }
        public StopBits StopBits
        {
            get { return stopBits; }
            set { this.RaiseAndSetIfChanged(ref stopBits, value); }
        }

        public Parity Parity
        {
            get { return parity; }
            set { this.RaiseAndSetIfChanged(ref parity, value); }
        }

        public DataBits DataBits
        {
            get { return dataBits; }
            set { this.RaiseAndSetIfChanged(ref dataBits, value); }
        }

        public ReactiveList<uint> SupportedBaudRates
        {
            get { return supportedBaudRates; }
            set { this.RaiseAndSetIfChanged(ref supportedBaudRates, value); }
        }

        public uint BaudRate
        {
            get { return baudRate; }
            set { this.RaiseAndSetIfChanged(ref baudRate, value); }
        }

        public Handshake Handshake { get; private set; }

        public PortConfiguration Configuration
        {
            get => configuration;
            set => this.RaiseAndSetIfChanged(ref configuration, value);
        }

        public ReactiveCommand<Unit, Unit> SetCommand { get; protected set; }
        public ReactiveCommand<Unit, Unit> CancelCommand { get; protected set; }
        private StopBits stopBits;
        private Parity parity;
        private DataBits dataBits;
        public ReactiveList<uint> supportedBaudRates;
        private uint baudRate;
        private PortConfiguration configuration;

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // The flag ensures the commands are released once, however often Dispose runs.
                    disposables.Dispose();
                }

                disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
