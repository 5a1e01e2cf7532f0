/*
 * Lets the user read a block of device memory. Typing an eight-character hex PeekAddress parses it
 * into PeekAddressDecimal and checks it against two accepted address ranges, which sets
 * ValidAddress and rebuilds the SupportedNumWords choices. SendRequest then asks the connected
 * device, found through the Splat locator, for that block. It writes the returned words as hex
 * into Response and puts a localized Passed or Failed in SuccessIndicator. ClearResponse empties
 * both outputs, and editing the address or NumWords clears SuccessIndicator. All subscriptions and
 * both commands are released together on Dispose.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text;
using ReactiveUI;
using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Core.Models;
using SelbeVio.Dashboard.Core.ViewModels;
using SelbeVio.Dashboard.Diagnostics.ViewModels;
using SelbeVio.Events;
using SelbeVio.Models;
using Splat;

namespace SelbeVio.Dashboard.Configuration.ViewModels
{
    public class PeekMemoryViewModel : SettingsViewModelBase
    {
        /// <summary>
        /// Resolved once in the constructor. Its Device is checked before each request because it
        /// may be null when nothing is connected.
        /// </summary>
        private IReactiveDeviceMonitor monitor;

        public override bool ShowItem => _showItem.Value;

        private ObservableAsPropertyHelper<bool> _showItem;

        public PeekMemoryViewModel(DeviceSupports ds, IObservable<ConfigurationViewMode> cm, SelbeVioSettings settings) :
            base(settings)
        {
            Group = SettingsGroup.Debug;
            Name = "PeekMemory".GetLocalizedValue<string>();
            Icon = MaterialDesignThemes.Wpf.PackIconKind.Code;
            _showItem =
                ds.WhenAnyValue(x => x.PeekPokeMemory)
                    .CombineLatest(cm,
                        (s, m) => (m == ConfigurationViewMode.Normal || m == ConfigurationViewMode.Advanced) &&
                                  s)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .ToProperty(this, x => x.ShowItem)
                    .DisposeWith(disposables);

            monitor = Locator.Current.GetService<IReactiveDeviceMonitor>();

            SendRequest = ReactiveCommand
                .CreateFromTask<Unit, Unit>(async _ =>
                {
                    // With no device connected or no valid address the command does nothing, and the
                    // previous Response and SuccessIndicator stay as they were.
                    if (monitor.Device != null && ValidAddress)
                    {
                        // Cleared before the await so an earlier result isn't shown while the
                        // request is pending.
                        Response = String.Empty;
                        SuccessIndicator = String.Empty;
                        // NumWords goes into MemoryByteListSize unchanged, and the loop below
                        // reads MemoryByteListSize + 1 entries from the reply. So NumWords 0
                        // yields one word and NumWords 3 yields four.
                        var request = new PeekPokeMemoryData
                        {
                            Address = PeekAddressDecimal,
                            MemoryByteListSize = NumWords,
                        };

                        var reply = await monitor.Device.RequestPeekDataAsync(request);

                        if (reply.Successful)
                        {
                            // Each entry contributes its bytes 0 to 3 as two uppercase hex digits
                            // apiece, so one word is eight characters and NumWords 1 gives a
                            // 16-character Response.
                            for (var c = 0; c < request.MemoryByteListSize + 1; c++)
                            {
                                stringBuilder.Append(reply.Data.MemoryByteList[c][0].ToString("X2"));
                                stringBuilder.Append(reply.Data.MemoryByteList[c][1].ToString("X2"));
                                stringBuilder.Append(reply.Data.MemoryByteList[c][2].ToString("X2"));
                                stringBuilder.Append(reply.Data.MemoryByteList[c][3].ToString("X2"));
                            }

                            Response = stringBuilder.ToString();
                            // The builder is a field shared across runs, so it is emptied after
                            // use to keep the next response from starting with this one.
                            stringBuilder.Clear();

                            SuccessIndicator = "Passed".GetLocalizedValue<string>();
                        }
                        else
                        {
                            SuccessIndicator = "Failed".GetLocalizedValue<string>();
                        }
                    }

                    return Unit.Default;
                }).DisposeWith(disposables);

            // Resets only the displayed output and leaves the address and word count as they are.
            ClearResponse = ReactiveCommand
                .Create(() =>
                {
                    Response = String.Empty;
                    SuccessIndicator = String.Empty;
                }).DisposeWith(disposables);

            this.WhenAnyValue(x => x.PeekAddress)
                .Subscribe(x =>
                {
                    // Any length other than eight marks the address invalid and keeps the last
                    // PeekAddressDecimal and SupportedNumWords.
                    if (x.Length == 8)
                    {
                        var tmp = SelbeVio.Dashboard.Configuration.Helpers.HexStringHelper.GetHex(x);

                        // The first four values from GetHex are joined with tmp[0] as the most
                        // significant byte.
                        PeekAddressDecimal = (uint)tmp[0] << 24 | (uint)tmp[1] << 16 | (uint)tmp[2] << 8 | tmp[3];

                        if (PeekAddressDecimal >= 0x08020000 && PeekAddressDecimal <= 0x080FFFFC)
                        {
                            SupportedNumWords = new ReactiveList<byte> { 0 };
                            // The options are 0, then 1 up to one less than min(floor((0x08100000
                            // - address) / 4), 8). At 0x080FFFF0 that bound is 4, giving 0 to 3.
                            // At 0x080FFFFC it is 1, giving only 0, and far from the end it is 8,
                            // giving 0 to 7.
                            for (byte i = 1; i < Math.Min(Math.Floor((0x08100000 - PeekAddressDecimal) / 4f), 8); i++)
                            {
                                SupportedNumWords.Add(i);
                            }

                            // Every accepted address resets the selection to 0, the first option.
                            NumWords = SupportedNumWords[0];
                            ValidAddress = true;
                        }
                        else if (PeekAddressDecimal >= 0x20000020 && PeekAddressDecimal <= 0x2001FFFC)
                        {
                            SupportedNumWords = new ReactiveList<byte> { 0 };
                            // Same rule against 0x20020000: at 0x2001FFF8 the bound is 2, giving 0
                            // and 1.
                            for (uint i = 1; i < Math.Min(Math.Floor((0x20020000 - PeekAddressDecimal) / 4f), 8); i++)
                            {
                                SupportedNumWords.Add((byte)i);
                            }

                            NumWords = SupportedNumWords[0];
                            ValidAddress = true;
                        }
                        else
                        {
                            ValidAddress = false;
                        }
                    }
                    else
                    {
                        ValidAddress = false;
                    }

                    // Runs for every address edit, valid or not, so a Passed or Failed from an
                    // earlier address doesn't linger.
                    SuccessIndicator = string.Empty;
                }).DisposeWith(disposables);


            // Assigned after the address subscription. That subscription's immediate run on the
            // empty initial address sets ValidAddress to false without touching this list, so 0 to
            // 9 stay the options until a valid address is entered.
            SupportedNumWords = new ReactiveList<byte>
            {
                0,
                1,
                2,
                3,
                4,
                5,
                6,
                7,
                8,
                9
            };

            // Also fires once on subscription with the initial value.
            this.WhenAnyValue(n => n.NumWords)
                .Subscribe(n => { SuccessIndicator = string.Empty; }).DisposeWith(disposables);
        }

        public ReactiveCommand<Unit, Unit> SendRequest { get; protected set; }
        public ReactiveCommand<Unit, Unit> ClearResponse { get; protected set; }

        private string peekAddress = string.Empty;
        /// <summary>
        /// Scratch buffer for formatting Response in SendRequest.
        /// </summary>
        private StringBuilder stringBuilder = new StringBuilder();

        public string PeekAddress
        {
            get => peekAddress;
            set => this.RaiseAndSetIfChanged(ref peekAddress, value);
        }

        private UInt32 peekAddressDecimal;

        public UInt32 PeekAddressDecimal
        {
            get => peekAddressDecimal;
            set => this.RaiseAndSetIfChanged(ref peekAddressDecimal, value);
        }

        private string response = string.Empty;

        public string Response
        {
            get => response;
            set => this.RaiseAndSetIfChanged(ref response, value);
        }

        private ReactiveList<byte> supportedNumWords;

        public ReactiveList<byte> SupportedNumWords
        {
            get => supportedNumWords;
            set => this.RaiseAndSetIfChanged(ref supportedNumWords, value);
        }

        private byte numWords;

        public byte NumWords
        {
            get => numWords;
            set => this.RaiseAndSetIfChanged(ref numWords, value);
        }

        /// <summary>
        /// Starts true but becomes false during construction, when the address subscription first
        /// sees the empty PeekAddress.
        /// </summary>
        private bool validAddress = true;

        public bool ValidAddress
        {
            get => validAddress;
            set => this.RaiseAndSetIfChanged(ref validAddress, value);
        }

        private string successIndicator = string.Empty;

        public string SuccessIndicator
        {
            get => successIndicator;
            set => this.RaiseAndSetIfChanged(ref successIndicator, value);
        }

        private bool disposed;

        private readonly CompositeDisposable disposables = new CompositeDisposable();

        /// <summary>
        /// Releases both commands and all subscriptions once, and later calls do nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    disposables.Dispose();
                }

                disposed = true;
            }
        }
    }
}
