/*
 * Lets the user write up to eight words into device memory. An eight-character hex PokeAddress is
 * parsed into PokeAddressDecimal and accepted only in the 0x20000020 to 0x2001FFFC range, which
 * sets ValidAddress and MaxNumWords. The hex PokeData text sets NumWords at eight characters per
 * word. SendRequest clamps NumWords to MaxNumWords, packs the parsed bytes into a request, trims
 * PokeData to what was used and writes it through the device monitor from the Splat locator. It
 * then reports Passed or Failed in SuccessIndicator.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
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
    public class PokeMemoryViewModel : SettingsViewModelBase
    {
        private IReactiveDeviceMonitor monitor;

        public override bool ShowItem => _showItem.Value;

        private ObservableAsPropertyHelper<bool> _showItem;

        public PokeMemoryViewModel(DeviceSupports ds, IObservable<ConfigurationViewMode> cm, SelbeVioSettings settings) :
            base(settings)
        {
            Group = SettingsGroup.Debug;
            Name = "PokeMemory".GetLocalizedValue<string>();
            Icon = MaterialDesignThemes.Wpf.PackIconKind.CodeAlt;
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
                    // Clamping also gates the write: MaxNumWords is 0 whenever the address is
                    // invalid, so NumWords becomes 0 and nothing is sent. With 80 characters of
                    // data and MaxNumWords 8, NumWords becomes 8.
                    NumWords = Math.Min(NumWords, MaxNumWords);
                    if (monitor.Device != null && NumWords > 0)
                    {
                        SuccessIndicator = String.Empty;
                        var request = new PeekPokeMemoryData
                        {
                            Address = PokeAddressDecimal,
                            MemoryByteListSize = (byte) (NumWords - 1)
                        };

                        var hex = SelbeVio.Dashboard.Configuration.Helpers.HexStringHelper.GetHex(PokeData);
                        // Word i takes GetHex values 4i to 4i+3, so two words use indices 0 to 7.
                        for (int i = 0; i < NumWords; i++)
                        {
                            request.MemoryByteList.Add(new[] { hex[i*4], hex[i*4 +1], hex[i*4 + 2], hex[i*4 + 3]});
                        }

                        // only store the interpreted bytes
                        if (PokeData.Length > NumWords * 8)
                        {
                            // Writing PokeData reruns its subscription, which recomputes the same
                            // NumWords from the trimmed length and clears SuccessIndicator again.
                            // For example, 20 characters with NumWords 2 become 16.
                            PokeData = PokeData.Substring(0, NumWords * 8);
                        }

                        var reply = await monitor.Device.WritePokeDataAsync(request);

                        if (reply.Successful)
                        {
                            SuccessIndicator = "Passed".GetLocalizedValue<string>();
                        }
                        else
                        {
                            SuccessIndicator = "Failed".GetLocalizedValue<string>();
                        }
                    }

                    return Unit.Default;
                }).DisposeWith(disposables);

            this.WhenAnyValue(x => x.PokeAddress)
                .Subscribe(x =>
                {
                    // Reset first so every path that doesn't reach the accepted range leaves 0,
                    // which blocks SendRequest through its clamp.
                    MaxNumWords = 0;
                    if (x.Length == 8)
                    {
                        var tmp = SelbeVio.Dashboard.Configuration.Helpers.HexStringHelper.GetHex(x);

                        // Joined with tmp[0] as the most significant byte, the same way the peek
                        // view builds its address.
                        PokeAddressDecimal = (uint)tmp[0] << 24 | (uint)tmp[1] << 16 | (uint)tmp[2] << 8 | tmp[3];
                        ValidAddress = false;

                        if (PokeAddressDecimal >= 0x20000020 && PokeAddressDecimal <= 0x2001FFFC)
                        {
                            ValidAddress = true;
                            // Limited by the words left before 0x20020000 and capped at 8:
                            // 0x2001FFF0 gives 4, 0x2001FFFC gives 1, and lower addresses give 8.
                            MaxNumWords = (byte)Math.Min(Math.Floor((0x20020000 - PokeAddressDecimal) / 4f), 8);
                            // Computed as MaxNumWords * 12 - 1, so 8 words give 95, the field's
                            // starting value, and 4 give 47. An eight-character address outside
                            // the range keeps the previous length.
                            MaxNumWordsLength = (byte)(MaxNumWords * 4 * 3 - 1);
                        }
                    }
                    else
                    {
                        // Clearing PokeData drives NumWords to 0 through the data subscription.
                        // This branch also runs once at construction for the empty initial
                        // address.
                        PokeData = string.Empty;
                        ValidAddress = false;
                        SuccessIndicator = string.Empty;
                    }
                }).DisposeWith(disposables);

            this.WhenAnyValue(x => x.PokeData)
                .Subscribe(x =>
                {
                    // Trailing characters short of a full word are ignored, so 20 characters give
                    // 2 words and 7 give 0.
                    NumWords = (byte) Math.Floor(PokeData.Length / 8f);
                    SuccessIndicator = string.Empty;
                }).DisposeWith(disposables);
        }

        public ReactiveCommand<Unit, Unit> SendRequest { get; protected set; }

        private string pokeAddress = string.Empty;

        public string PokeAddress
        {
            get => pokeAddress;
            set => this.RaiseAndSetIfChanged(ref pokeAddress, value);
        }

        /// <summary>
        /// The starting value equals the length computed for eight words.
        /// </summary>
        private byte maxNumWordsLength = 95;

        private UInt32 pokeAddressDecimal;

        public UInt32 PokeAddressDecimal
        {
            get => pokeAddressDecimal;
            set => this.RaiseAndSetIfChanged(ref pokeAddressDecimal, value);
        }

        private string pokeData = string.Empty;

        public string PokeData
        {
            get => pokeData;
            set => this.RaiseAndSetIfChanged(ref pokeData, value);
        }

        private byte numWords;

        public byte NumWords
        {
            get => numWords;
            set => this.RaiseAndSetIfChanged(ref numWords, value);
        }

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

        private byte maxNumWords;

        public byte MaxNumWords
        {
            get => maxNumWords;
            set => this.RaiseAndSetIfChanged(ref maxNumWords, value);
        }

        public byte MaxNumWordsLength
        {
            get => maxNumWordsLength;
            set => this.RaiseAndSetIfChanged(ref maxNumWordsLength, value);
        }

        private bool disposed;

        private readonly CompositeDisposable disposables = new CompositeDisposable();

        /// <summary>
        /// Releases the command and subscriptions once, and later calls do nothing.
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
