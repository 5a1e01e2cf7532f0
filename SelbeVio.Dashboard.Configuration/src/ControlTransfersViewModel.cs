/*
 * Drives a settings page that sends pass-through packets to the connected device on four channels
 * (RS232, TTL, GPIO state and keyboard) and shows what comes back. Each send command calls
 * SendControlTransfer. That method turns the message text into a byte list with GetHex, writes one
 * ComPassThroughData to the monitor's current device, and then clears the matching input text.
 * Replies come in on the device's ComStatusObservable. That subscription is rebuilt whenever the
 * monitor's Device changes, and it updates the response properties on the main thread. Keyboard
 * responses are compared with the last message sent to set IsResponseMatched.
 */
using ReactiveUI;
using SelbeVio.Dashboard.Configuration.Helpers;
using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Core.Models;
using SelbeVio.Dashboard.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;
using MaterialDesignThemes.Wpf;
using Splat;
using SelbeVio.Dashboard.Diagnostics.ViewModels;
using SelbeVio.Dashboard.Resources.Helpers;

namespace SelbeVio.Dashboard.Configuration.ViewModels
{
    public class ControlTransfersViewModel : SettingsViewModelBase
    {
        /// <summary>
        /// Resolved from the Splat locator in the constructor; every send writes to whatever device
        /// this monitor holds at that moment.
        /// </summary>
        private IReactiveDeviceMonitor monitor;

        /// <summary>
        /// Backs ShowItem: true only while the view mode is Standard or Developer and the device
        /// supports control-transfer data.
        /// </summary>
        private ObservableAsPropertyHelper<bool> showItem;

        private bool enabledControlRS232 = true;
        private string controlMessageRS232 = string.Empty;
        private string controlResponseRS232 = string.Empty;

        private bool enabledControlTTL = true;
        private string controlMessageTTL = string.Empty;
        private string controlResponseTTL = string.Empty;

        private bool enabledControlGPIO = true;
        /// <summary>
        /// Output levels the user chooses; SendControlTransfer turns them into three bytes of a
        /// DeviceState packet.
        /// </summary>
        private GpioSignal txOutputState;
        private GpioSignal rxOutputState;
        private GpioSignal selOutputState;
        /// <summary>
        /// Input levels from the last DeviceState reply, shown as "High" or "Low", or empty after
        /// ClearResponseGPIO.
        /// </summary>
        private string txInputState = string.Empty;
        private string rxInputState = string.Empty;
        private string selInputState = string.Empty;

        private bool enabledControlKeyboard = true;
        private string controlMessageKeyboardHex = string.Empty;
        private string controlMessageKeyboardAscii = string.Empty;
        private string controlResponseKeyboard = string.Empty;
        /// <summary>
        /// Last keyboard message sent, kept in hex text form for comparison with the response after
        /// the input fields are cleared.
        /// </summary>
        private string tempControlMessageKeyboardHex = string.Empty;
        private string tempControlMessageKeyboardAscii = string.Empty;

        private ComPassThroughData responseData;
        /// <summary>
        /// Bytes per chunk for the ASCII keyboard send; at the default of 50, each packet carries
        /// 100 hex characters.
        /// </summary>
        private ushort payloadSize = 50;
        /// <summary>
        /// Milliseconds the ASCII keyboard send waits after each chunk.
        /// </summary>
        private ushort delaySetting = 100;
        private bool isResponseMatched;

        private readonly CompositeDisposable disposables = new CompositeDisposable();
        /// <summary>
        /// Holds only the subscription to the current device's status stream, so it can be cleared
        /// when the device changes without touching the rest.
        /// </summary>
        private readonly CompositeDisposable deviceDisposables = new CompositeDisposable();

        private bool disposed;

        /// <summary>
        /// Builds the page for the designer with a device that supports everything and Developer
        /// view mode.
        /// </summary>
        [Obsolete("Only use for design mode support")]
        public ControlTransfersViewModel() :
            this(new DeviceSupports(true), Observable.Return(ConfigurationViewMode.Developer), SelbeVioSettings.CreateDesignerSettings(false))
        {
        }

        public ControlTransfersViewModel(DeviceSupports ds, IObservable<ConfigurationViewMode> cm, SelbeVioSettings settings)
            : base(settings)
        {
            Group = SettingsGroup.Technical;
            Name = LocalizationProviderHelper.GetLocalizedValue<string>("ControlTransfers");
            Icon = PackIconKind.FeatureSearchOutline;

            // CombineLatest emits nothing until both the view mode and the support flag have
            // produced a value, so ShowItem stays false until then.
            cm.CombineLatest(ds.WhenAnyValue(x => x.ControlTransferData), (m, s) =>
                (m == ConfigurationViewMode.Standard || m == ConfigurationViewMode.Developer) && s)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.ShowItem, out showItem)
                .DisposeWith(disposables);

            monitor = Locator.Current.GetService<IReactiveDeviceMonitor>();

            SendControlRS232 = ReactiveCommand.CreateFromTask<Unit, Unit>(async _ =>
                {
                    return await SendControlTransfer(ComPassThroughPacketType.PortRS232, ControlMessageRS232);
                })
                .DisposeWith(disposables);

            ClearResponseRS232 = ReactiveCommand.Create(() =>
            {
                ControlResponseRS232 = string.Empty;
            })
                .DisposeWith(disposables);

            // Disabling the RS232 port in settings discards any message still typed for it.
            SelbeVioSettings.PortRS232.WhenAnyValue(x => x.Enable).Subscribe(x =>
            {
                if (!x)
                {
                    ControlMessageRS232 = string.Empty;
                }
            })
                .DisposeWith(disposables);

            SendControlTTL = ReactiveCommand.CreateFromTask<Unit, Unit>(async _ =>
                {
                    return await SendControlTransfer(ComPassThroughPacketType.PortTTL, ControlMessageTTL);
                })
                .DisposeWith(disposables);

            ClearResponseTTL = ReactiveCommand.Create(() =>
            {
                ControlResponseTTL = string.Empty;
            })
                .DisposeWith(disposables);

            // Same rule for the TTL port: turning it off empties its pending message.
            SelbeVioSettings.PortTTL.WhenAnyValue(x => x.Enable).Subscribe(x =>
            {
                if (!x)
                {
                    ControlMessageTTL = string.Empty;
                }
            })
                .DisposeWith(disposables);

            // Passes an empty string; SendControlTransfer adds the three output-state bytes for
            // this packet type.
            SendControlGPIO = ReactiveCommand.CreateFromTask<Unit, Unit>(async _ =>
                {
                    return await SendControlTransfer(ComPassThroughPacketType.DeviceState, string.Empty);
                })
                .DisposeWith(disposables);

            ClearResponseGPIO = ReactiveCommand.Create(() =>
            {
                TxInputState = string.Empty;
                RxInputState = string.Empty;
                SelInputState = string.Empty;
            })
                    .DisposeWith(disposables);

            SendControlKeyboardHex = ReactiveCommand.CreateFromTask<Unit, Unit>(async _ =>
                {
                    // Copied before sending because SendControlTransfer clears
                    // ControlMessageKeyboardHex once the write finishes, and the response check
                    // needs the sent text.
                    TempControlMessageKeyboardHex = ControlMessageKeyboardHex;
                    return await SendControlTransfer(ComPassThroughPacketType.Keyboard, ControlMessageKeyboardHex);
                })
                .DisposeWith(disposables);

            // Splits the ASCII message into packets of PayloadSize bytes. Example: "HELLO" becomes
            // "48454C4C4F"; with PayloadSize 2 the chunks are "4845", "4C4C" and "4F", sent
            // DelaySetting milliseconds apart.
            SendControlKeyboardAscii = ReactiveCommand.CreateFromTask<Unit, Unit>(async _ =>
                {
                    var subString = string.Empty;
                    var payload = BitConverter.ToString(Encoding.ASCII.GetBytes(ControlMessageKeyboardAscii)).Replace("-", "");
                    TempControlMessageKeyboardAscii = payload;
                    // Two hex characters per byte, so the chunk length in characters is twice
                    // PayloadSize.
                    int payloadByteSize = PayloadSize * 2;

                    while (payload.Length > 0)
                    {
                        if (payload.Length > payloadByteSize)
                        {
                            subString = payload.Substring(0, payloadByteSize);
                        }
                        else
                        {
                            subString = payload;
                        }

                        // Drops the chunk just taken; when fewer than payloadByteSize characters
                        // remain, the last chunk took them all and the loop ends.
                        if (payload.Length > payloadByteSize)
                        {
                            payload = payload.Remove(0, payloadByteSize);
                        }
                        else
                        {
                            payload = string.Empty;
                        }

                        // The send is not awaited, so pacing comes only from the delay below; each
                        // finished send also clears both keyboard input fields.
                        SendControlTransfer(ComPassThroughPacketType.Keyboard, subString).Forget();

                        // Runs after every chunk, the last one included, so the command finishes
                        // one delay after the final send starts.
                        await Task.Delay(DelaySetting);
                    }

                    return Unit.Default;
                })
                    .DisposeWith(disposables);

            // Also resets both stored messages, so a later response is not matched against an
            // earlier send.
            ClearResponseKeyboard = ReactiveCommand.Create(() =>
                {
                    ControlResponseKeyboard = string.Empty;
                    IsResponseMatched = false;
                    this.TempControlMessageKeyboardAscii = string.Empty;
                    this.TempControlMessageKeyboardHex = string.Empty;
                })
                    .DisposeWith(disposables);

            // Rebinds the status subscription each time the monitor reports a different device,
            // including a change to null.
            monitor.WhenAnyValue(x => x.Device)
                .Subscribe(x =>
                {
                    // CompositeDisposable.Clear disposes the previous device's subscription but
                    // keeps the container usable for the next one.
                    this.deviceDisposables.Clear();

                    if (x != null)
                    {
                        // Replies are handled on the UI thread because they update bound
                        // properties and append to strings.
                        this.monitor.Device.ComStatusObservable.ObserveOn(RxApp.MainThreadScheduler).Subscribe(y =>
                        {
                            switch (y.Type)
                            {
                                case ComPassThroughPacketType.None:
                                    break;
                                case ComPassThroughPacketType.PortRS232:
                                    // Appends the bytes as uppercase hex without separators; for
                                    // example, 0x0A, 0xFF adds "0AFF" to the existing text.
                                    ControlResponseRS232 += BitConverter.ToString(y.Payload.ToArray()).Replace("-", "");
                                    break;
                                case ComPassThroughPacketType.PortTTL:
                                    ControlResponseTTL += BitConverter.ToString(y.Payload.ToArray()).Replace("-", "");
                                    break;
                                // The reply's first three bytes are read as Tx, Rx and Sel, in the
                                // same order SendControlTransfer writes them; 1 means High and any
                                // other value means Low.
                                case ComPassThroughPacketType.DeviceState:
                                    if (y.Payload[0] == 1)
                                    {
                                        TxInputState = "High";
                                    }
                                    else
                                    {
                                        TxInputState = "Low";
                                    }

                                    if (y.Payload[1] == 1)
                                    {
                                        RxInputState = "High";
                                    }
                                    else
                                    {
                                        RxInputState = "Low";
                                    }

                                    if (y.Payload[2] == 1)
                                    {
                                        SelInputState = "High";
                                    }
                                    else
                                    {
                                        SelInputState = "Low";
                                    }

                                    break;
                                // Keyboard packets have no case here, so this stream never changes
                                // ControlResponseKeyboard.
                                default:
                                    break;
                            }
                        }).DisposeWith(this.deviceDisposables);
                    }
                })
                .DisposeWith(disposables);

            // Skip(1) ignores the value WhenAnyValue emits at subscription. The response text is
            // turned into the hex of its ASCII bytes and compared with either stored message. For
            // example, sent ASCII "HI" is stored as "4849", and a response "HI" matches.
            // BitConverter gives uppercase hex, so hex typed in lowercase never matches.
            this.WhenAnyValue(x => x.ControlResponseKeyboard).Skip(1).Subscribe(x =>
            {
                var responseInput = BitConverter.ToString(Encoding.ASCII.GetBytes(this.ControlResponseKeyboard)).Replace("-", "");
                this.IsResponseMatched = this.TempControlMessageKeyboardAscii == responseInput || this.TempControlMessageKeyboardHex == responseInput;
            })
                .DisposeWith(this.disposables);
        }

        /// <summary>
        /// Writes one packet and then clears the input for that channel. If the write throws, the
        /// clearing step is never reached and the typed text remains.
        /// </summary>
        public async Task<Unit> SendControlTransfer(ComPassThroughPacketType packetType, string stringPayload)
        {
            var payload = stringPayload.GetHex().ToList();

            // For DeviceState, three bytes follow any parsed text, in the order Tx, Rx, Sel: 0x01
            // for High, 0x00 for anything else.
            if (packetType == ComPassThroughPacketType.DeviceState)
            {
                if (TxOutputState == GpioSignal.High)
                {
                    payload.Add(0x01);
                }
                else
                {
                    payload.Add(0x00);
                }

                if (RxOutputState == GpioSignal.High)
                {
                    payload.Add(0x01);
                }
                else
                {
                    payload.Add(0x00);
                }

                if (SelOutputState == GpioSignal.High)
                {
                    payload.Add(0x01);
                }
                else
                {
                    payload.Add(0x00);
                }
            }

            var data = new ComPassThroughData()
            {
                PacketType = packetType,
                Payload = payload
            };

            await monitor.Device.WriteComPassThroughDataAsync(data);

            // The clearing runs inside Task.Run, so these setters raise their change notifications
            // from a thread-pool thread rather than the caller's.
            return await Task.Run(() =>
            {
                switch (packetType)
                {
                    case ComPassThroughPacketType.PortRS232:
                        ControlMessageRS232 = string.Empty;
                        break;
                    case ComPassThroughPacketType.PortTTL:
                        ControlMessageTTL = string.Empty;
                        break;
                    // A keyboard send clears both the hex and the ASCII input, whichever of the
                    // two was used.
                    case ComPassThroughPacketType.Keyboard:
                        ControlMessageKeyboardHex = string.Empty;
                        ControlMessageKeyboardAscii = string.Empty;
                        break;
                    // GPIO sends leave the chosen output states as they are so they can be sent
                    // again.
                    default:
                        break;
                }

                return Unit.Default;
            });
        }

        public ReactiveCommand<Unit, Unit> SendControlRS232 { get; protected set; }
        public ReactiveCommand<Unit, Unit> ClearResponseRS232 { get; protected set; }
        public ReactiveCommand<Unit, Unit> SendControlTTL { get; protected set; }
        public ReactiveCommand<Unit, Unit> ClearResponseTTL { get; protected set; }
        public ReactiveCommand<Unit, Unit> SendControlGPIO { get; protected set; }
        public ReactiveCommand<Unit, Unit> ClearResponseGPIO { get; protected set; }
        public ReactiveCommand<Unit, Unit> SendControlKeyboardHex { get; protected set; }
        public ReactiveCommand<Unit, Unit> SendControlKeyboardAscii { get; protected set; }
        public ReactiveCommand<Unit, Unit> ClearResponseKeyboard { get; protected set; }

        public override bool ShowItem => showItem.Value;

        public bool EnabledControlRS232
        {
            get => enabledControlRS232;
            set => this.RaiseAndSetIfChanged(ref enabledControlRS232, value);
        }
        public string ControlMessageRS232
        {
            get => controlMessageRS232;
            set => this.RaiseAndSetIfChanged(ref controlMessageRS232, value);
        }
        public string ControlResponseRS232
        {
            get => controlResponseRS232;
            set => this.RaiseAndSetIfChanged(ref controlResponseRS232, value);
        }

        public bool EnabledControlTTL
        {
            get => enabledControlTTL;
            set => this.RaiseAndSetIfChanged(ref enabledControlTTL, value);
        }
        public string ControlMessageTTL
        {
            get => controlMessageTTL;
            set => this.RaiseAndSetIfChanged(ref controlMessageTTL, value);
        }
        public string ControlResponseTTL
        {
            get => controlResponseTTL;
            set => this.RaiseAndSetIfChanged(ref controlResponseTTL, value);
        }

        public bool EnabledControlGPIO
        {
            get => enabledControlGPIO;
            set => this.RaiseAndSetIfChanged(ref enabledControlGPIO, value);
        }
        public GpioSignal TxOutputState
        {
            get => txOutputState;
            set => this.RaiseAndSetIfChanged(ref txOutputState, value);
        }
        public GpioSignal RxOutputState
        {
            get => rxOutputState;
            set => this.RaiseAndSetIfChanged(ref rxOutputState, value);
        }
        public GpioSignal SelOutputState
        {
            get => selOutputState;
            set => this.RaiseAndSetIfChanged(ref selOutputState, value);
        }
        public string TxInputState
        {
            get => txInputState;
            set => this.RaiseAndSetIfChanged(ref txInputState, value);
        }
        public string RxInputState
        {
            get => rxInputState;
            set => this.RaiseAndSetIfChanged(ref rxInputState, value);
        }
        public string SelInputState
        {
            get => selInputState;
            set => this.RaiseAndSetIfChanged(ref selInputState, value);
        }

        public bool EnabledControlKeyboard
        {
            get => enabledControlKeyboard;
            set => this.RaiseAndSetIfChanged(ref enabledControlKeyboard, value);
        }

        public string ControlMessageKeyboardHex
        {
            get => controlMessageKeyboardHex;
            set => this.RaiseAndSetIfChanged(ref controlMessageKeyboardHex, value);
        }

        public string ControlMessageKeyboardAscii
        {
            get => controlMessageKeyboardAscii;
            set => this.RaiseAndSetIfChanged(ref controlMessageKeyboardAscii, value);
        }

        public string ControlResponseKeyboard
        {
            get => controlResponseKeyboard;
            set => this.RaiseAndSetIfChanged(ref controlResponseKeyboard, value);
        }

        public string TempControlMessageKeyboardHex
        {
            get => tempControlMessageKeyboardHex;
            set => this.RaiseAndSetIfChanged(ref tempControlMessageKeyboardHex, value);
        }

        public string TempControlMessageKeyboardAscii
        {
            get => tempControlMessageKeyboardAscii;
            set => this.RaiseAndSetIfChanged(ref tempControlMessageKeyboardAscii, value);
        }

        public ComPassThroughData ResponseData
        {
            get => responseData;
            set => this.RaiseAndSetIfChanged(ref responseData, value);
        }

        /// <summary>
        /// Used only by the ASCII keyboard command; the hex command sends its whole text in a
        /// single packet.
        /// </summary>
        public ushort PayloadSize
        {
            get => payloadSize;
            set => this.RaiseAndSetIfChanged(ref payloadSize, value);
        }


        /// <summary>
        /// Passed to Task.Delay, so it is a delay in milliseconds.
        /// </summary>
        public ushort DelaySetting
        {
            get => delaySetting;
            set => this.RaiseAndSetIfChanged(ref delaySetting, value);
        }

        /// <summary>
        /// Recomputed each time ControlResponseKeyboard changes after the first value, and reset to
        /// false by ClearResponseKeyboard.
        /// </summary>
        public bool IsResponseMatched
        {
            get => isResponseMatched;
            set => this.RaiseAndSetIfChanged(ref isResponseMatched, value);
        }

        /// <summary>
        /// Disposes the device subscription before the long-lived ones; the disposed flag turns
        /// repeat calls into no-ops.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.deviceDisposables.Dispose();
                    this.disposables.Dispose();
                }

                this.disposed = true;
            }
        }
    }
}
