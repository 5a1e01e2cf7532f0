/*
 * Loads recorded angle and LED-delta frames, either from the visualization buffer service or from
 * CSV logs, and lets the user tick frames and upload them to the connected device as numbered
 * packets. It then controls playback of the uploaded frames by index and shows the touch and angle
 * reports the device returns while playback runs. Every device write is followed by
 * RequeryDataInjectionConfig, whose frame limits, ready flags, playback state and index feed back
 * into later clamps and command gating. SelectedTabIndex decides which list is counted, sent or
 * cleared, and keeps the selected row in step with the buffer's current key in both directions.
 */
using ReactiveUI;
using Splat;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;
using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Visualization;
using SelbeVio.Dashboard.Visualization.Services;
using SelbeVio.Dashboard.Visualization.Models;
using SelbeVio.Dashboard.Diagnostics.ViewModels;
using SelbeVio.Dashboard.Diagnostics.Models;
using SelbeVio.Dashboard.Resources;
using SelbeVio.Dashboard.Resources.Helpers;
using SelbeVio.Dashboard.Resources.Services;
using SelbeVio.Events;

namespace SelbeVio.Dashboard.Visualization.ViewModels
{
    /// <summary>
    /// View model behind the data-injection tab; ISupportsActivation lets the view's deactivation
    /// switch off the device's injection log, reset the playback index and empty both frame lists.
    /// </summary>
    public class DataInjectionTestViewModel : HostWindowViewModel, ISupportsActivation
    {
        /// <summary>
        /// Values 0, 1 and 2 are what SelectedTabIndex is compared against, so their order has to
        /// match the tab positions the view reports.
        /// </summary>
        private enum TabIndex { Angle, LED, Result };
        /// <summary>
        /// These byte values are written into playbackData.PlaybackType and clearData.ClearType and
        /// compared with the device's PlaybackDataState; None (zero) is the stopped state.
        /// </summary>
        private enum PlaybackTypes : byte { None = 0x00, Angle = 52, LED = 54 };

        /// <summary>
        /// Rows the user can tick for angle injection; change tracking is turned on so toggling a
        /// row reaches UpdateNumSelected.
        /// </summary>
        private ReactiveList<AngleData> angleInjectionData = new ReactiveList<AngleData>();
        private ReactiveList<LedData> ledInjectionData = new ReactiveList<LedData>();
        private List<short> ledRawPacketsSent = new List<short>();
        /// <summary>
        /// SendLED appends every value it sends from a selected sensor, cast first to byte, so only
        /// the low eight bits are kept; nothing shown here clears it.
        /// </summary>
        private List<short> ledDeltaPacketsSent = new List<short>();

        private IReactiveDeviceMonitor monitor = null;
        private ICommonDialogService commonDialog = null;
        /// <summary>
        /// One shared instance that SendPlayback and StopPlayback mutate and rewrite to the device;
        /// PlaybackType and PlayIndex always hold the last values sent.
        /// </summary>
        private OutputPlaybackData playbackData = new OutputPlaybackData() { PlaybackType = (byte)PlaybackTypes.None, PlayIndex = 0 };
        /// <summary>
        /// Shared by ClearData, which sets ClearType to the current tab's type before each write.
        /// </summary>
        private OutputClearData clearData = new OutputClearData() { ClearType = (byte)PlaybackTypes.None };
        /// <summary>
        /// Countdown subscription created by InjectionLogStartTimeout; it is disposed and replaced
        /// whenever a new countdown starts.
        /// </summary>
        private IDisposable timerObs = null;
        /// <summary>
        /// Emits true only while no log countdown is running and playback is off; it is the
        /// can-execute gate for SendAngle, SendLED, ClearData and RefreshNumSelected.
        /// </summary>
        private IObservable<bool> timerObsTimeoutObs = null;
        /// <summary>
        /// Reused for every touch report and cleared after each one, so it never carries text from
        /// one report into the next.
        /// </summary>
        private StringBuilder stringBuilder = new StringBuilder();
        private string touchResponsePacket = "";
        private ReactiveList<SensorAngleData> angleResponseData = new ReactiveList<SensorAngleData>();
        /// <summary>
        /// Last tab other than Result; switching to Result and back to the same tab therefore does
        /// not trigger a recount.
        /// </summary>
        private int previousSelectedTabIndex = (int)TabIndex.Angle;
        private bool deviceConnected = false;
        private bool firmwareSupported = false;
        private byte playbackIndex = 0;
        private int selectedTabIndex = (int)TabIndex.Angle;
        /// <summary>
        /// Highest PlayIndex that increments and SendPlayback allow; SendPlayback recomputes it
        /// from the frame limit and the selection count.
        /// </summary>
        private byte MaxNumPackets = 4;
        private bool playbackModeEnabled = false;
        private int numSelected = 0;
        private int timerObsTimeoutSec = 0;
        private bool allowAngleDataInjection = false;
        private bool allowLEDDataInjection = false;
        private bool allowAngleDataInjectionVisual = false;
        private bool allowLEDDataInjectionVisual = false;
        /// <summary>
        /// Frame limits come from the device through RequeryDataInjectionConfig and fall back to
        /// zero whenever the config cannot be read.
        /// </summary>
        private byte angleInjectionFrameLimit = 0;
        private byte ledInjectionFrameLimit = 0;
        /// <summary>
        /// -1 means no row is selected; the buffer-sync handlers only move the buffer when the
        /// index is above -1.
        /// </summary>
        private int selectedAngleInjectionDataIndex = -1;
        private int selectedLEDInjectionDataIndex = -1;
        private bool angleInjectionPlaybackReady = false;
        private bool ledInjectionPlaybackReady = false;

        public ViewModelActivator Activator { get; } = new ViewModelActivator();
        /// <summary>
        /// Lives as long as the view model, for commands and property subscriptions;
        /// deviceDisposables is cleared on every device change so only the current device's report
        /// streams stay subscribed.
        /// </summary>
        private readonly CompositeDisposable disposables = new CompositeDisposable();
        private readonly CompositeDisposable deviceDisposables = new CompositeDisposable();

        /// <summary>
        /// Every command is built here. SendPlayback uses ClearResponse, and SendIncrement and
        /// SendDecrement use SendPlayback, only when they run, so it does not matter that
        /// ClearResponse is created after SendPlayback.
        /// </summary>
        public DataInjectionTestViewModel(IReactiveDeviceMonitor monitor, ICommonDialogService commonDialog)
        {
            this.monitor = monitor;
            this.commonDialog = commonDialog;

            // Without change tracking, ItemChanged would not fire when AngleSelected or Selected
            // is toggled, and NumSelected would go stale.
            this.AngleInjectionData.ChangeTrackingEnabled = true;
            this.LEDInjectionData.ChangeTrackingEnabled = true;

            this.BufferService = Splat.Locator.Current.GetService<VisualizationBufferService>();

            // Example: with TimerObsTimeoutSec at 3, or with playback on, this yields false and
            // the gated commands are disabled until the countdown reaches 0 and playback stops.
            this.timerObsTimeoutObs = this.WhenAnyValue(t => t.TimerObsTimeoutSec, p => p.PlaybackModeEnabled, (t, p) => t == 0 && p == false)
                                            .ObserveOn(RxApp.MainThreadScheduler);

            // Runs once for the current device and again on every change, including a change to
            // null.
            this.monitor.WhenAnyValue(d => d.Device)
                 .Subscribe(d =>
                 {
                     // Drops the previous device's report subscriptions before any new ones are
                     // made, so an old device's reports stop updating this view model.
                     this.deviceDisposables.Clear();

                     if (d != null)
                     {
                         this.DeviceConnected = true;

                         // While playback runs, each touch report is turned into text of raw
                         // coordinates. Example: points (10,20) and (30,40) give "( 10 , 20 ) , (
                         // 30 , 40 )".
                         d.TouchFrameReportObservable.Subscribe(t =>
                          {
                              if (this.PlaybackModeEnabled)
                              {
                                  for (int i = 0; i < t.Count; i++)
                                  {
                                      stringBuilder.Append("( ");
                                      stringBuilder.Append(t[i].RawX);
                                      stringBuilder.Append(" , ");
                                      stringBuilder.Append(t[i].RawY);
                                      stringBuilder.Append(" )");

                                      if (i < t.Count - 1)
                                      {
                                          stringBuilder.Append(" , ");
                                      }
                                  }

                                  this.TouchResponsePacket = stringBuilder.ToString();
                                  stringBuilder.Clear();
                              }
                              else
                              {
                                  // Outside playback every incoming report blanks the text, so old
                                  // results do not linger.
                                  this.TouchResponsePacket = string.Empty;
                              }

                          }).DisposeWith(this.deviceDisposables);

                        // While playback runs, each angle report is copied into AngleResponseData,
                        // which the view shows. Sensor entries are added the first time a sensor
                        // index appears and are kept afterwards; they are removed only by
                        // ClearResponse, StopPlayback or SendLED.
                        d.AngleReportObservable.Subscribe(a =>
                         {
                             if (this.PlaybackModeEnabled)
                             {
                                 for (int s = 0; s < a.Sensors.Count(); s++)
                                 {
                                     //initialize
                                     if (this.AngleResponseData.Count < s + 1)
                                     {
                                         this.AngleResponseData.Add(new SensorAngleData(s));
                                         this.AngleResponseData[s].Blobs = new ReactiveList<BlobData>();
                                     }
                                     // Each sensor always shows ten blob slots. Slots past the
                                     // blobs in the report are zeroed: a report with 3 blobs fills
                                     // slots 0 to 2 and zeroes 3 to 9, so values from an earlier,
                                     // fuller report do not remain.
                                     for (int b = 0; b < 10; b++)
                                     {
                                         if (this.AngleResponseData[s].Blobs.Count < b + 1)
                                         {
                                             this.AngleResponseData[s].Blobs.Add(new BlobData());
                                         }
                                         if (a.Sensors[s].Blobs.Count > b)
                                         {
                                             this.AngleResponseData[s].Blobs[b].EntryAngle = a.Sensors[s].Blobs[b].EntryAngle;
                                             this.AngleResponseData[s].Blobs[b].ExitAngle = a.Sensors[s].Blobs[b].ExitAngle;
                                             this.AngleResponseData[s].Blobs[b].BlobWidth = a.Sensors[s].Blobs[b].BlobWidth;
                                             this.AngleResponseData[s].Blobs[b].Transparency = a.Sensors[s].Blobs[b].Transparency;
                                         }
                                         else
                                         {
                                             this.AngleResponseData[s].Blobs[b].EntryAngle = 0;
                                             this.AngleResponseData[s].Blobs[b].ExitAngle = 0;
                                             this.AngleResponseData[s].Blobs[b].BlobWidth = 0;
                                             this.AngleResponseData[s].Blobs[b].Transparency = 0;
                                         }
                                     }
                                 }
                             }
                         }).DisposeWith(this.deviceDisposables);

                        // FirmwareSupported gates UpdateSelectionData, so frames can be loaded
                        // from the buffer only while a device reporting data-injection support is
                        // attached.
                        this.FirmwareSupported = d.Supports.DataInjection;
                     }
                     else
                     {
                         // With no device, both flags go false; the report subscriptions were
                         // already removed by the Clear above.
                         this.DeviceConnected = false;
                         this.FirmwareSupported = false;
                     }
                 })
                 .DisposeWith(this.disposables);

            // Uploads the ticked angle frames. Each frame becomes a sequence of angle and
            // angle-extension packet pairs, and each sent row gets its position as PlaybackIndex.
            // The device config is read back at the end.
            this.SendAngle = ReactiveCommand.CreateFromTask(async args =>
            {
                this.UpdateNumSelected();
                // Clearing every PlaybackIndex first means only rows sent in this run show an
                // index afterwards.
                foreach (AngleData data in this.AngleInjectionData)
                {
                    data.PlaybackIndex = null;
                }
                // This query is deferred and is evaluated again on every enumeration, so Last,
                // Count and ElementAt below always see the current selection, including rows just
                // unticked by the trim loop.
                var AngleDataSelected = from s in this.AngleInjectionData
                                        where s.AngleSelected == true
                                        select s;
                if (this.NumSelected > this.AngleInjectionFrameLimit)
                {
                    // The warning is not awaited, so the upload goes ahead while the box is still
                    // open.
                    commonDialog.ShowMessageBoxAsync(String.Format("Frame selection limit surpassed. Sent only the first {0}.", this.AngleInjectionFrameLimit),
                            WpfMessageBoxButton.OK, WpfMessageBoxImage.Warning)
                                .DisposeWith(this.disposables)
                                .Forget();

                    // Unticks the last selected row until the count fits. Example: limit 4 and 6
                    // ticked leaves the first 4 ticked. NumSelected is recounted from the query
                    // here because the ItemChanged recount runs later on the main-thread
                    // scheduler.
                    while (this.NumSelected > this.AngleInjectionFrameLimit)
                    {
                        AngleDataSelected.Last<AngleData>().AngleSelected = false;
                        this.NumSelected = AngleDataSelected.Count<AngleData>();
                    }
                }

                OutputAngleData dataAngle = new OutputAngleData();
                OutputAngleDataEx dataAngleEx = new OutputAngleDataEx();

                // These arrays are replaced by the out parameters of the next call; only their
                // element count matters here.
                short[][] angle = new short[AngleDataSelected.Count<AngleData>()][];
                short[][] angleEx = new short[AngleDataSelected.Count<AngleData>()][];

                // Flattens each selected frame into two parallel short arrays, activeCameras times
                // 20 long, with entry and exit angles in one and blob widths and transparencies in
                // the other.
                ReactiveListAngleDataToShortAngleArray(AngleDataSelected, out angle, out angleEx);

                // A byte counter; its value becomes both PacketIndex and the row's PlaybackIndex,
                // so SendPlayback can later address the frame by that number.
                for (byte i = 0; i < AngleDataSelected.Count<AngleData>(); i++)
                {
                    short[] AngleData = angle[i];
                    short[] AngleDataEx = angleEx[i];
                    int AngleDataLength = dataAngle.AngleData.Length;
                    // Integer division, so a remainder shorter than one payload is not sent.
                    // Example: with 3 cameras a frame holds 60 values; a 30-value payload gives 2
                    // packets, which read offsets 0 to 29 and 30 to 59 through the stride of 30
                    // below.
                    byte numPackets = (byte)(AngleData.Length / AngleDataLength);

                    for (byte n = 0; n < numPackets; n++)
                    {
                        //fill angle and angleEx data arrays with data
                        for (byte j = 0; j < AngleDataLength; j++)
                        {
                            dataAngle.AngleData[j] = AngleData[n * 30 + j];
                            dataAngleEx.AngleDataEx[j] = AngleDataEx[n * 30 + j];
                        }

                        // Both packet kinds carry the same PacketNum, TotalPacketNum and
                        // PacketIndex, so each extension packet lines up with its angle packet.
                        dataAngle.PacketNum = n; ;
                        dataAngle.TotalPacketNum = numPackets;
                        dataAngle.PacketIndex = i;
                        dataAngleEx.PacketNum = n;
                        dataAngleEx.TotalPacketNum = numPackets;
                        dataAngleEx.PacketIndex = i;

                        // Send angledata and angledataEx packets sequentially
                        try
                        {
                            // The angle packet is written and awaited before its extension packet.
                            // A failure, including a missing device, is swallowed, and the loop
                            // carries on to the next packet.
                            await this.monitor.Device.WriteOutputAngleDataAsync(dataAngle);
                            await this.monitor.Device.WriteOutputAngleDataExAsync(dataAngleEx);
                        }
                        catch
                        {
                            /* Cannot write output angle data 0x62 or 0x63 */
                        }
                    }

                    // The index is recorded even if some writes for this frame failed, since
                    // failures are not reported out of the loop.
                    AngleDataSelected.ElementAt<AngleData>(i).PlaybackIndex = i;
                }

                // Reading the config back picks up the device's new frame limits and ready flags,
                // which gate ClearData and the clamps in SendPlayback.
                await this.RequeryDataInjectionConfig();

                return System.Reactive.Unit.Default;
            }, this.timerObsTimeoutObs).DisposeWith(this.disposables);

            // Uploads the ticked LED frames. Each sensor of each frame is split into packets of 29
            // LED values in delta mode, and PacketIndex is the frame's position in the selection.
            this.SendLED = ReactiveCommand.CreateFromTask(async args =>
            {
                this.UpdateNumSelected();
                foreach (LedData data in this.LEDInjectionData)
                {
                    data.PlaybackIndex = null;
                }
                var LedDataSelected = from s in this.LEDInjectionData
                                      where s.Selected == true
                                      select s;
                if (this.NumSelected > this.LEDInjectionFrameLimit)
                {
                    commonDialog.ShowMessageBoxAsync(String.Format("Frame selection limit surpassed. Sent only the first {0}.", this.LEDInjectionFrameLimit),
                            WpfMessageBoxButton.OK, WpfMessageBoxImage.Warning)
                                .DisposeWith(this.disposables)
                                .Forget();

                    while (this.NumSelected > this.LEDInjectionFrameLimit)
                    {
                        LedDataSelected.Last<LedData>().Selected = false;
                        this.NumSelected = LedDataSelected.Count<LedData>();
                    }
                }
                // Angle results left from an earlier playback are cleared before new LED data is
                // sent.
                this.AngleResponseData.Clear();
                // One packet object is reused for every write; each write is awaited before the
                // object is changed for the next packet.
                OutputLedData outputLedData = new OutputLedData();

                for (byte Packet = 0; Packet < LedDataSelected.Count<LedData>(); Packet++)
                {
                    for (int j = 0; j < LedDataSelected.ElementAt<LedData>(Packet).Sensors.Count<SensorLEDValues>(); j++)
                    {
                        outputLedData.SensorId = LedDataSelected.ElementAt<LedData>(Packet).Sensors[j].SensorId;
                        outputLedData.LedMode = DebugLedMode.Delta;
                        outputLedData.PacketIndex = Packet; //LED Packet Index, not sensor index
                        // Packets needed for this sensor, rounded up. Example: 70 LEDs give
                        // ceil(70/29) = 3 packets carrying 29, 29 and 12 values, with the last
                        // packet's remaining 17 slots set to 0.
                        outputLedData.TotalPacketNum = (byte)Math.Ceiling((double)LedDataSelected.ElementAt<LedData>(Packet).Sensors[j].LEDs.Count / (double)29);

                        for (byte numTotalPackets = 0; numTotalPackets < outputLedData.TotalPacketNum; numTotalPackets++)
                        {
                            outputLedData.PacketNum = numTotalPackets;
                            for (int k = 0; k < 29; k++)
                            {
                                //This part of the code outputs data based on the LedMode, pactkint it in the order it should go to fit in a packet
                                if (LedDataSelected.ElementAt<LedData>(Packet).Sensors[j].SensorSelected == true && k + (29 * numTotalPackets) < LedDataSelected.ElementAt<LedData>(Packet).Sensors[j].LEDs.Count)
                                {
                                    // Negative values are sent as 0. A sensor that is not selected
                                    // still sends its packets, but every slot is 0.
                                    outputLedData.LedData[k] = (LedDataSelected.ElementAt<LedData>(Packet).Sensors[j].LEDs[k + (29 * numTotalPackets)] > 0) ? (ushort)LedDataSelected.ElementAt<LedData>(Packet).Sensors[j].LEDs[k + (29 * numTotalPackets)] : (ushort)0;
                                    ledDeltaPacketsSent.Add((short)(byte)LedDataSelected.ElementAt<LedData>(Packet).Sensors[j].LEDs[k + (29 * numTotalPackets)]);
                                }
                                else
                                {
                                    // Also reached past the end of the sensor's LED list, which
                                    // pads the last packet with zeros.
                                    outputLedData.LedData[k] = 0;
                                }
                            }

                            try
                            {
                                await this.monitor.Device.WriteOutputLedDataAsync(outputLedData);
                            }
                            catch
                            {
                                /* Cannot write Output Led Data 0x7E */
                            }
                        }

                        // Set once per sensor with the same value, so a frame with no sensors
                        // sends nothing and keeps a null PlaybackIndex.
                        LedDataSelected.ElementAt<LedData>(Packet).PlaybackIndex = Packet;
                    }
                }

                await this.RequeryDataInjectionConfig();

                return System.Reactive.Unit.Default;
            }, this.timerObsTimeoutObs).DisposeWith(this.disposables);

            // Starts playback, or moves it to a new index, for the current tab's data. It has no
            // can-execute gate, so SendIncrement and SendDecrement can call it while playback is
            // running.
            this.SendPlayback = ReactiveCommand.CreateFromTask(async args =>
            {
                // Buffered data is saved before entering a playback mode; if the buffer is already
                // in a playback mode it is not saved again.
                if (this.BufferService.Mode != PlayMode.AnglePlayback && this.BufferService.Mode != PlayMode.LEDPlayback)
                {
                    await this.BufferService.SaveData(true);
                }

                this.PlaybackModeEnabled = true;
                // Awaited so old responses are gone before the device starts returning reports for
                // the new frame.
                await this.ClearResponse.Execute();

                if (this.PlaybackIndex < 0)
                {
                    this.PlaybackIndex = 0;
                }

                // Puts the buffer into the matching playback mode, picks the playback type and
                // caps the index at the device's frame limit minus one. Example: limit 4 and index
                // 7 give index 3.
                switch (SelectedTabIndex)
                {
                    case ((int)TabIndex.Angle):
                        {
                            if (this.BufferService.Mode != PlayMode.AnglePlayback)
                            {
                                await this.BufferService.SetPlaybackMode(PlayMode.AnglePlayback);
                            }

                            this.playbackData.PlaybackType = (byte)PlaybackTypes.Angle;

                            if (this.PlaybackIndex > this.AngleInjectionFrameLimit - 1)
                            {
                                this.PlaybackIndex = (byte)(this.AngleInjectionFrameLimit - 1);
                            }

                            this.MaxNumPackets = (byte)(this.AngleInjectionFrameLimit - 1);
                        }
                        break;
                    case ((int)TabIndex.LED):
                        {
                            if (this.BufferService.Mode != PlayMode.LEDPlayback)
                            {
                                await this.BufferService.SetPlaybackMode(PlayMode.LEDPlayback);
                            }

                            this.playbackData.PlaybackType = (byte)PlaybackTypes.LED;

                            if (this.PlaybackIndex > this.LEDInjectionFrameLimit - 1)
                            {
                                this.PlaybackIndex = (byte)(this.LEDInjectionFrameLimit - 1);
                            }

                            this.MaxNumPackets = (byte)(this.LEDInjectionFrameLimit - 1);
                        }
                        break;
                    // On the Result tab, PlaybackType and MaxNumPackets keep whatever values they
                    // had from an earlier run.
                    default:
                        {
                            //Does nothing if the result tab is selected.
                        }
                        break;
                }
                // The highest index is also capped by the last selected frame. Example: limit 8
                // gives 7; with 3 ticked, min(7, 2) = 2, and an index of 5 becomes 2. With nothing
                // ticked, the cast wraps to 255 and only the frame limit applies.
                this.MaxNumPackets = Math.Min(this.MaxNumPackets, (byte)(this.NumSelected - 1));

                if (this.PlaybackIndex > this.MaxNumPackets)
                {
                    this.PlaybackIndex = this.MaxNumPackets;
                }

                // PlayIndex has to be copied in after all the clamping, since the device receives
                // the shared playbackData object.
                this.playbackData.PlayIndex = this.PlaybackIndex;

                try
                {
                    // A failed write is swallowed; the requery below then reports what the device
                    // actually holds.
                    await this.monitor.Device.WriteOutputPlaybackDataAsync(this.playbackData);
                }
                catch
                {
                    // Cannot write output playback data 0x67
                }

                // The requery can overwrite PlaybackModeEnabled and PlaybackIndex with the state
                // the device reports.
                await this.RequeryDataInjectionConfig();

                return System.Reactive.Unit.Default;
            }).DisposeWith(this.disposables);

            // Stops playback on the device and clears the displayed responses. The argument is
            // true for a user button press; only then is the buffer's earlier mode restored.
            // Dispose passes false.
            this.StopPlayback = ReactiveCommand.CreateFromTask<Boolean>(async buttonPressed =>
            {
                this.PlaybackModeEnabled = false;
                // Playback type None tells the device to stop; the current index is sent along
                // with it.
                this.playbackData.PlaybackType = (byte)PlaybackTypes.None;
                this.playbackData.PlayIndex = this.PlaybackIndex;

                // The write is skipped when no device is attached, but local state is still reset
                // and the requery still runs.
                if (this.monitor?.Device != null)
                {
                    try
                    {
                        await this.monitor.Device.WriteOutputPlaybackDataAsync(this.playbackData);
                    }
                    catch
                    {
                        /* Error writing Stop Data Playback State */
                    }
                }

                this.AngleResponseData.Clear();
                this.TouchResponsePacket = string.Empty;

                if (buttonPressed)
                {
                    // Returns to the mode the buffer had before playback, except that Buffer maps
                    // to Live.
                    if (this.BufferService.PrePlaybackMode != PlayMode.Buffer)
                    {
                        await this.BufferService.SetPlaybackMode(this.BufferService.PrePlaybackMode);
                    }
                    else
                    {
                        await this.BufferService.SetPlaybackMode(PlayMode.Live);
                    }
                }

                await this.RequeryDataInjectionConfig();
            }).DisposeWith(this.disposables);

            // Moves the playback index up by one, stopping at MaxNumPackets. Example: index 2 with
            // a maximum of 2 becomes 3 and is clamped back to 2.
            this.SendIncrement = ReactiveCommand.Create(() =>
            {
                byte Index = this.PlaybackIndex;
                PlaybackIndex = (byte)(Index + 1);
                if (PlaybackIndex > MaxNumPackets)
                {
                    PlaybackIndex = MaxNumPackets;
                }

                // The resend is fired without waiting for it, so this command finishes before
                // SendPlayback does.
                if (this.PlaybackModeEnabled)
                {
                    // Send the Playback Index
                    this.SendPlayback.Execute().Subscribe();
                }
            }).DisposeWith(this.disposables);

            // Moves the playback index down by one, stopping at 0, and resends it while playback
            // is on.
            this.SendDecrement = ReactiveCommand.Create(() =>
            {
                if (this.PlaybackIndex <= 0)
                {
                    PlaybackIndex = 0;
                }
                else
                {
                    byte Index = this.PlaybackIndex;
                    PlaybackIndex = (byte)(Index - 1);
                }

                if (this.PlaybackModeEnabled)
                {
                    this.SendPlayback.Execute().Subscribe();
                }
            }).DisposeWith(this.disposables);

            // Clears the displayed results only; the device and the frame lists are left alone.
            this.ClearResponse = ReactiveCommand.Create(() =>
            {
                AngleResponseData.Clear();
                TouchResponsePacket = string.Empty;
            }).DisposeWith(this.disposables);

            // Sends a clear request for the current tab's data only if the last requery reported
            // that data as ready, and then drops every row's PlaybackIndex. On the Result tab, or
            // when nothing is ready, it only requeries.
            this.ClearData = ReactiveCommand.CreateFromTask(async args =>
            {
                if (this.SelectedTabIndex == (int)TabIndex.Angle && this.AngleInjectionPlaybackReady)
                {
                    this.clearData.ClearType = (byte)PlaybackTypes.Angle;

                    try
                    {
                        await this.monitor.Device.WriteOutputClearDataAsync(this.clearData);
                    }
                    catch
                    {
                        /* Failed send clear angle data 0x68 */
                    }

                    foreach (AngleData data in this.AngleInjectionData)
                    {
                        data.PlaybackIndex = null;
                    }
                }
                else if (this.SelectedTabIndex == (int)TabIndex.LED && this.LEDInjectionPlaybackReady)
                {
                    this.clearData.ClearType = (byte)PlaybackTypes.LED;

                    try
                    {
                        await this.monitor.Device.WriteOutputClearDataAsync(this.clearData);
                    }
                    catch
                    {
                        /* failed to send clear led data 0x7A*/
                    }

                    foreach (LedData data in this.LEDInjectionData)
                    {
                        data.PlaybackIndex = null;
                    }
                }

                await this.RequeryDataInjectionConfig();

                return Unit.Default;
            }, this.timerObsTimeoutObs).DisposeWith(this.disposables);

            // Lets the view force a recount; it is disabled under the same conditions as the send
            // commands.
            this.RefreshNumSelected = ReactiveCommand.Create(() =>
            {
                this.UpdateNumSelected();
            }, this.timerObsTimeoutObs).DisposeWith(this.disposables);

            // On a tab change, recounts the ticks for the new tab and, in Buffer or File mode,
            // selects the row whose key matches the buffer's current key.
            this.WhenAnyValue(sti => sti.SelectedTabIndex)
                .Subscribe(sti =>
                {
                    // Switching to Result does not recount, so NumSelected keeps the count of the
                    // last data tab, which SendPlayback then uses.
                    if (this.previousSelectedTabIndex != sti && sti != (int)TabIndex.Result)
                    {
                        this.UpdateNumSelected();
                    }
                    if (sti != (int)TabIndex.Result)
                    {
                        this.previousSelectedTabIndex = sti;
                    }
                    if ((this.BufferService.Mode == PlayMode.Buffer || this.BufferService.Mode == PlayMode.File))
                    {
                        if (sti == (int)TabIndex.Angle && this.AngleInjectionData != null && this.AngleInjectionData.Count > 0)
                        {
                            // When no row matches, FirstOrDefault with the predicate returns null,
                            // which differs from the first row, so this branch still runs and
                            // IndexOf is given null. Otherwise the result is the index of the
                            // first row carrying the key.
                            if (this.AngleInjectionData.FirstOrDefault().AngleLogSyncId == this.BufferService.CurrentKey || this.AngleInjectionData.FirstOrDefault(a => a.AngleLogSyncId == this.BufferService.CurrentKey) != this.AngleInjectionData.FirstOrDefault())
                            {
                                this.SelectedAngleInjectionDataIndex = this.AngleInjectionData.IndexOf(this.AngleInjectionData.FirstOrDefault(a => a.AngleLogSyncId == this.BufferService.CurrentKey));
                            }
                            else
                            {
                                this.SelectedAngleInjectionDataIndex = -1;
                            }
                        }

                        else if (sti == (int)TabIndex.LED && this.LEDInjectionData != null && this.LEDInjectionData.Count > 0)
                        {
                            if (this.LEDInjectionData.FirstOrDefault().LogId == this.BufferService.CurrentKey || this.LEDInjectionData.FirstOrDefault(l => l.LogId == this.BufferService.CurrentKey) != this.LEDInjectionData.FirstOrDefault())
                            {
                                this.SelectedLEDInjectionDataIndex = this.LEDInjectionData.IndexOf(this.LEDInjectionData.FirstOrDefault(l => l.LogId == this.BufferService.CurrentKey));
                            }
                            else
                            {
                                this.SelectedLEDInjectionDataIndex = -1;
                            }
                        }
                    }
                })
                .DisposeWith(this.disposables);

            // The same key-to-row matching, run when the buffer's current key moves instead of
            // when the tab changes.
            this.WhenAnyValue(k => k.BufferService.CurrentKey)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(k =>
                {
                    if (this.BufferService.Mode == PlayMode.Buffer || this.BufferService.Mode == PlayMode.File)
                    {
                        if (this.SelectedTabIndex == (int)TabIndex.Angle && this.AngleInjectionData != null && this.AngleInjectionData.Count > 0)
                        {
                            if (this.AngleInjectionData.FirstOrDefault().AngleLogSyncId == k || this.AngleInjectionData.FirstOrDefault(a => a.AngleLogSyncId == k) != this.AngleInjectionData.FirstOrDefault())
                            {
                                this.SelectedAngleInjectionDataIndex = this.AngleInjectionData.IndexOf(this.AngleInjectionData.FirstOrDefault(a => a.AngleLogSyncId == k));
                            }
                            else
                            {
                                this.SelectedAngleInjectionDataIndex = -1;
                            }
                        }
                        else if (this.SelectedTabIndex == (int)TabIndex.LED && this.LEDInjectionData != null && this.LEDInjectionData.Count > 0)
                        {
                            if (this.LEDInjectionData.FirstOrDefault().LogId == k || this.LEDInjectionData.FirstOrDefault(l => l.LogId == k) != this.LEDInjectionData.FirstOrDefault())
                            {
                                this.SelectedLEDInjectionDataIndex = this.LEDInjectionData.IndexOf(this.LEDInjectionData.FirstOrDefault(l => l.LogId == k));
                            }
                            else
                            {
                                this.SelectedLEDInjectionDataIndex = -1;
                            }
                        }
                    }
                })
                .DisposeWith(this.disposables);

            // Row-to-buffer direction: a selected row moves the buffer to that row's key. The
            // buffer's key change comes back through the handler above and sets the same index,
            // and RaiseAndSetIfChanged then stops the round trip.
            this.WhenAnyValue(a => a.SelectedAngleInjectionDataIndex, l => l.SelectedLEDInjectionDataIndex)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe((observer) =>
                {
                    if (this.BufferService.Mode == PlayMode.Buffer || this.BufferService.Mode == PlayMode.File)
                    {
                        if (this.SelectedTabIndex == (int)TabIndex.Angle && this.AngleInjectionData != null && this.AngleInjectionData.Count > 0 && observer.Item1 > -1)
                        {
                            this.BufferService.CurrentIndex = this.BufferService.GetIndexOfKey(this.AngleInjectionData.ElementAt(observer.Item1).AngleLogSyncId);
                        }
                        else if (this.SelectedTabIndex == (int)TabIndex.LED && this.LEDInjectionData != null && this.LEDInjectionData.Count > 0 && observer.Item2 > -1)
                        {
                            this.BufferService.CurrentIndex = this.BufferService.GetIndexOfKey(this.LEDInjectionData.ElementAt(observer.Item2).LogId);
                        }
                    }
                })
                .DisposeWith(this.disposables);

            // WhenAnyObservable follows the property, so the recount keeps working after
            // UpdateSelectionData or an import replaces the list.
            this.WhenAnyObservable(x => x.AngleInjectionData.ItemChanged)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(a =>
                    {
                        this.UpdateNumSelected();
                    })
                .DisposeWith(this.disposables);

            this.WhenAnyObservable(x => x.LEDInjectionData.ItemChanged)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(a =>
                {
                    this.UpdateNumSelected();
                })
                .DisposeWith(this.disposables);

            // The disposable made here runs when the view deactivates. It switches off the
            // device's injection log, resets the index to 0 and empties both frame lists, so
            // reopening the tab starts from nothing loaded.
            this.WhenActivated(localDisposable =>
            {
                Disposable.Create(() =>
                {
                    if (this.monitor?.Device != null)
                    {
                        // turn off data injection log
                        this.monitor.Device.DataInjectionLogOn = false;
                    }

                    // reset playback index
                    this.PlaybackIndex = 0;

                    this.AngleInjectionData.Clear();
                    this.LEDInjectionData.Clear();
                }).DisposeWith(localDisposable);
            });
        }

        /// <summary>
        /// Reloads the frame lists from the buffer service, but only for a supporting device and
        /// only for the kinds the allow flags permit. Each new list needs change tracking turned on
        /// again.
        /// </summary>
        public void UpdateSelectionData()
        {
            if (FirmwareSupported)
            {
                if (AllowAngleDataInjection)
                {
                    AngleInjectionData = BufferService.GetAngleInjectioData();
                    AngleInjectionData.ChangeTrackingEnabled = true;
                }

                if (AllowLEDDataInjection)
                {
                    LEDInjectionData = BufferService.GetLEDInjectioData();
                    LEDInjectionData.ChangeTrackingEnabled = true;
                }
            }
        }

        /// <summary>
        /// Asks for an angle log and replaces AngleInjectionData with the parsed frames; a
        /// cancelled dialog gives an empty list.
        /// </summary>
        private async Task ImportAngleInjectionData()
        {
            await UIThreadHelper.RunAsync(async () =>
            {
                string logPath = await LocateAngleLogFile();

                AngleInjectionData = ParseAngleLogFile(logPath).Result;
            }).DisposeWith(this.disposables);
        }

        /// <summary>
        /// Returns the chosen path, or an empty string when the dialog is cancelled.
        /// </summary>
        private async Task<string> LocateAngleLogFile()
        {
            string logPath = string.Empty;

            await UIThreadHelper.RunAsync(async () =>
            {
                string initialDirectory = Path.Combine(AppInfo.ApplicationDirectoryPath, "Logs");
                // The filter lists only files whose names end in log_angle.csv, starting in the
                // application's Logs folder.
                var logFileDialog = await this.commonDialog.ShowOpenFileDialogAsync("Select Log Folder", "log angle(log_angle.csv)|*log_angle.csv", initialDirectory);

                if (logFileDialog.Success)
                {
                    try
                    {
                        logPath = logFileDialog.FilePath;
                    }
                    catch
                    {
                        this.commonDialog.ShowMessageBoxAsync("Failed to read log folder",
                                                  WpfMessageBoxButton.OK,
                                                  WpfMessageBoxImage.Warning)
                                         .DisposeWith(this.disposables)
                                         .Forget();
                    }
                }
            }).DisposeWith(this.disposables);

            return logPath;
        }

        /// <summary>
        /// Parses an angle log on a thread-pool thread. After the header, lines are read in pairs,
        /// with TOTAL_LOG_COLUMNS as the pair size. The first line of a pair creates the frame, its
        /// sensors and ten blobs per sensor; both lines then write into those blobs. An odd
        /// trailing line is ignored.
        /// </summary>
        private Task<ReactiveList<AngleData>> ParseAngleLogFile(string filePath)
        {
            return Task.Run(() =>
            {
                const int TOTAL_LOG_COLUMNS = 2;
                const int STREAM_COUNTER_COLUMN = 30;
                const int MAX_BLOBS = 10;
                const int L_ANGLE_COLUMN = 23;
                const int R_ANGLE_COLUMN = 24;
                const int NO_ANGLE = -1;
                const int FIRST_BLOB_COLUMN = 1;
                const int SECOND_BLOB_COLUMN = 2;
                const int CAMERA_COLUMN_RANGE = 30;

                var Angles = new ReactiveList<AngleData>();

                // The empty path from a cancelled dialog yields an empty list without touching the
                // disk.
                if (string.IsNullOrEmpty(filePath))
                {
                    return Angles;
                }
                // Whatever extension the chosen file has, the .csv file of the same name is read.
                string csvfile = Path.ChangeExtension(filePath, ".csv");

                string[] lines;
                try
                {
                    // A read failure shows a warning without waiting for it and returns an empty
                    // list.
                    lines = File.ReadAllLines(csvfile);
                }
                catch
                {
                    // Cannot read the log folder
                    this.commonDialog.ShowMessageBoxAsync("Failed to read log folder",
                                              WpfMessageBoxButton.OK,
                                              WpfMessageBoxImage.Warning)
                                     .DisposeWith(this.disposables)
                                     .Forget();

                    return Angles;
                }

                // remove header
                lines = SubArray(lines, 1, lines.Length - 1);

                for (int i = 0; i < lines.Length / 2; i++)
                {
                    for (int j = 0; j < 2; j++)
                    {
                        string[] splitValue = lines[i * TOTAL_LOG_COLUMNS + j].Split(',');

                        if (j == 0)
                        {
                            // The value in column 30 of the first line becomes the frame's sync
                            // id, which the buffer-sync handlers compare with the buffer's current
                            // key.
                            Angles.Add(new AngleData(Convert.ToUInt32(splitValue[STREAM_COUNTER_COLUMN]), true));
                            // Frame/Stream Counter [Angle Sync Num]
                            Angles.Last<AngleData>().Sensors = new ReactiveList<SensorAngleData>();
                        }

                        // The camera count is the value in the third-to-last column plus one.
                        // Example: a value of 2 gives 3 cameras.
                        var numCameras = Convert.ToInt16(splitValue[splitValue.Length - 3]) + 1;
                        for (int k = 0; k < numCameras; k++)
                        {
                            if (j == 0)
                            {
                                Angles.Last<AngleData>().Sensors.Add(new SensorAngleData(k));
                                Angles.Last<AngleData>().Sensors[k].Blobs = new ReactiveList<BlobData>();
                            }

                            for (int l = 0; l < MAX_BLOBS; l++)
                            {
                                if (j == 0)
                                {
                                    Angles.Last<AngleData>().Sensors[k].Blobs.Add(new BlobData());
                                }

                                // Camera k's blob l is read from columns 1+2l+31k and 2+2l+31k.
                                // Example: camera 1, blob 0 uses columns 32 and 33. If neither
                                // column 23 nor column 24 holds -1, the pair is stored as entry
                                // and exit angles; otherwise as width and transparency. Columns
                                // past the line's end are skipped.
                                if (Convert.ToInt16(splitValue[L_ANGLE_COLUMN]) != NO_ANGLE && Convert.ToInt16(splitValue[R_ANGLE_COLUMN]) != NO_ANGLE && (SECOND_BLOB_COLUMN + l * 2 + k * CAMERA_COLUMN_RANGE + k) < splitValue.Length)
                                {
                                    Angles.Last<AngleData>().Sensors[k].Blobs[l].EntryAngle = Convert.ToInt16(splitValue[FIRST_BLOB_COLUMN + l * 2 + k * CAMERA_COLUMN_RANGE + k]);      //Entry angle
                                    Angles.Last<AngleData>().Sensors[k].Blobs[l].ExitAngle = Convert.ToInt16(splitValue[SECOND_BLOB_COLUMN + l * 2 + k * CAMERA_COLUMN_RANGE + k]);      //Exit angle
                                }
                                else if ((SECOND_BLOB_COLUMN + l * 2 + k * CAMERA_COLUMN_RANGE + k) < splitValue.Length)
                                {
                                    Angles.Last<AngleData>().Sensors[k].Blobs[l].BlobWidth = Convert.ToInt16(splitValue[FIRST_BLOB_COLUMN + l * 2 + k * CAMERA_COLUMN_RANGE + k]);      //Entry width
                                    Angles.Last<AngleData>().Sensors[k].Blobs[l].Transparency = Convert.ToInt16(splitValue[SECOND_BLOB_COLUMN + l * 2 + k * CAMERA_COLUMN_RANGE + k]);      //Exit width
                                }
                            }
                        }
                    }
                }

                return Angles;
            });
        }

        /// <summary>
        /// Asks for one or more LED delta logs and replaces LEDInjectionData with the frames parsed
        /// from all of them.
        /// </summary>
        private async Task ImportLEDInjectionData()
        {
            await UIThreadHelper.RunAsync(async () =>
            {
                string[] logPath = await LocateLEDLogFile();

                LEDInjectionData = ParseLEDDeltaLogFile(logPath).Result;
            }).DisposeWith(this.disposables);
        }

        private async Task<string[]> LocateLEDLogFile()
        {
            // Holds one empty entry so a cancelled dialog passes one empty path, which the parser
            // skips.
            string[] logPath = new string[] { string.Empty };

            await UIThreadHelper.RunAsync(async () =>
            {
                string initialDirectory = Path.Combine(AppInfo.ApplicationDirectoryPath, "Logs");
                // Several files may be chosen; the filter lists CSV names containing log_LED and
                // then Delta.
                var logFileDialog = await this.commonDialog.ShowOpenFileDialogAsync("Select LED Delta Log Files", "log_LED Delta|*log_LED*Delta*.csv", initialDirectory);

                if (logFileDialog.Success)
                {
                    try
                    {
                        logPath = logFileDialog.FilePaths;
                    }
                    catch
                    {
                        this.commonDialog.ShowMessageBoxAsync("Failed to read log folder",
                                                  WpfMessageBoxButton.OK,
                                                  WpfMessageBoxImage.Warning)
                                         .DisposeWith(this.disposables)
                                         .Forget();
                    }
                }
            }).DisposeWith(this.disposables);

            return logPath;
        }

        /// <summary>
        /// Parses LED delta logs on a thread-pool thread. The name suffix after "log_LED" selects
        /// one of two layouts; any other suffix is skipped. Frames from all files are collected
        /// into one list.
        /// </summary>
        private Task<ReactiveList<LedData>> ParseLEDDeltaLogFile(string[] filePaths)
        {
            return Task.Run(() =>
            {
                var LED = new ReactiveList<LedData>();

                foreach (string filePath in filePaths)
                {
                    if (!string.IsNullOrEmpty(filePath))
                    {
                        string csvfile = Path.ChangeExtension(filePath, ".csv");

                        string[] lines;
                        try
                        {
                            lines = File.ReadAllLines(csvfile);
                        }
                        catch
                        {
                            // Cannot read the log folder
                            this.commonDialog.ShowMessageBoxAsync("Failed to read log folder",
                                                      WpfMessageBoxButton.OK,
                                                      WpfMessageBoxImage.Warning)
                                             .DisposeWith(this.disposables)
                                             .Forget();
                            // An unreadable file shows a warning and the loop moves on to the next
                            // path.
                            continue;
                        }

                        // remove header
                        lines = SubArray(lines, 1, lines.Length - 1);

                        // The file name is taken from the last segment after a backslash.
                        String[] filename = filePath.Split('\\');
                        String H = filename[filename.Length - 1];

                        String fileType = H.Substring(H.IndexOf("log_LED"), H.Length - H.IndexOf("log_LED"));

                        // One frame per file. The log id is the name before "log_LED" with one
                        // trailing underscore removed. Example:
                        // "12345_log_LEDDeltaInjectionData.csv" gives "12345_", then "12345". Each
                        // line then holds one sensor, with its id in column 0 and LED values from
                        // column 2 on.
                        if (fileType == "log_LEDDeltaInjectionData.csv")
                        {
                            H = H.Substring(0, H.IndexOf("log_LED"));
                            if (H.LastIndexOf('_') == H.Length - 1)
                            {
                                H = H.Substring(0, H.Length - 1);
                            }
                            var led = new LedData(Convert.ToUInt64(H), DebugLedMode.Delta);
                            for (int i = 0; i < lines.Length; i++)
                            {
                                string[] splitValue = lines[i].Split(',');
                                led.Sensors.Add(new SensorLEDValues(Convert.ToByte(splitValue[0])));
                                for (int j = 2; j < splitValue.Length; j++)
                                {
                                    // Sensors[i] relies on each line adding exactly one sensor, in
                                    // line order.
                                    led.Sensors[i].LEDs.Add((int)Convert.ToUInt16(splitValue[j]));

                                }
                            }
                            LED.Add(led);
                        }
                        else if (fileType == "log_LEDPercentDelta.csv")
                        {
                            // Many frames per file, with frame number in column 0, sensor id in
                            // column 1 and LEDs from column 3 on. A frame ends when a sensor-0 row
                            // with an unseen frame number arrives, and it is kept only with
                            // exactly ActiveCameras sensors. Example with 2 cameras: rows
                            // (5,0),(5,1),(6,0),(6,1) keep frame 5 when (6,0) arrives and frame 6
                            // at the end.
                            try
                            {
                                // A placeholder frame with id 0; it collects rows seen before the
                                // first sensor-0 row and is kept only if those rows complete it.
                                LedData led = new LedData(0ul, DebugLedMode.Delta);
                                var sensorsFilledList = new List<int>();

                                for (int i = 0; i < lines.Length; i++)
                                {
                                    string[] splitValue = lines[i].Split(',');
                                    int frameNum = Convert.ToInt32(splitValue[0]);
                                    byte sensorId = Convert.ToByte(splitValue[1]);

                                    if (!sensorsFilledList.Contains(frameNum) && sensorId == 0)
                                    {
                                        if (led != null)
                                        {
                                            if (led.Sensors.Count == this.monitor.DeviceConfiguration.ActiveCameras)
                                            {
                                                LED.Add(led);
                                            }
                                        }

                                        sensorsFilledList.Add(frameNum);

                                        led = new LedData(Convert.ToUInt64(splitValue[0]), DebugLedMode.Delta);
                                    }

                                    // Rows past the camera count overwrite the matching sensor's
                                    // existing values, position by position, instead of adding
                                    // sensors.
                                    if (led.Sensors.Count < this.monitor.DeviceConfiguration.ActiveCameras)
                                    {
                                        led.Sensors.Add(new SensorLEDValues(sensorId));

                                        for (int j = 3; j < splitValue.Length; j++)
                                        {
                                            led.Sensors.Last<SensorLEDValues>().LEDs.Add((int)Convert.ToUInt16(splitValue[j]));
                                        }
                                    }
                                    else if (sensorId < led.Sensors.Count)
                                    {
                                        for (int j = 3; j < splitValue.Length; j++)
                                        {
                                            led.Sensors[sensorId].LEDs[j - 3] = (int)Convert.ToUInt16(splitValue[j]);
                                        }
                                    }
                                }

                                // The last frame has no following sensor-0 row, so it is added
                                // here when complete.
                                if (sensorsFilledList.Count > 0 && led.Sensors.Count == this.monitor.DeviceConfiguration.ActiveCameras)
                                {
                                    LED.Add(led);
                                }
                            }
                            catch
                            {
                                //Failed to read log folder
                                this.commonDialog.ShowMessageBoxAsync("Failed to read log folder",
                                                          WpfMessageBoxButton.OK,
                                                          WpfMessageBoxImage.Warning)
                                                 .DisposeWith(this.disposables)
                                                 .Forget();

                                // An exception anywhere in this layout drops the rest of the file,
                                // but frames already added stay in the list.
                                continue;
                            }
                        }
                    }
                }
                return LED;
            });
        }

        private static T[] SubArray<T>(T[] data, int index, int length)
        {
            T[] result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }

        /// <summary>
        /// Each frame becomes activeCameras times 20 shorts in two parallel arrays. Camera j's blob
        /// k uses positions j*20+2k and j*20+2k+1. Example: camera 1, blob 3 uses 26 and 27. With
        /// no device configuration activeCameras is 0, the arrays are empty, and SendAngle computes
        /// zero packets.
        /// </summary>
        private void ReactiveListAngleDataToShortAngleArray(IEnumerable<AngleData> angleDatas, out short[][] angle, out short[][] angleEx)
        {
            int activeCameras = 0;
            if (this.monitor?.DeviceConfiguration?.ActiveCameras != null)
            {
                activeCameras = this.monitor.DeviceConfiguration.ActiveCameras;
            }

            angle = new short[angleDatas.Count()][];
            angleEx = new short[angleDatas.Count()][];

            for (int i = 0; i < angleDatas.Count(); i++)
            {
                angle[i] = new short[activeCameras * 20];
                angleEx[i] = new short[activeCameras * 20];

                for (int j = 0; j < activeCameras; j++)
                {
                    for (int k = 0; k < angleDatas.ElementAt(i).Sensors[j].Blobs.Count(); k++)
                    {
                        // A sensor that is not selected still takes up its positions, but they are
                        // set to zero, so the layout does not shift.
                        if (angleDatas.ElementAt(i).Sensors[j].SensorSelected == true)
                        {
                            angle[i][j * 20 + k * 2] = angleDatas.ElementAt(i).Sensors[j].Blobs[k].EntryAngle; //[0 - 59] => left angle camera 0, right angle camera 0, left angle camera 1, right angle camera 1
                            angleEx[i][j * 20 + k * 2] = angleDatas.ElementAt(i).Sensors[j].Blobs[k].BlobWidth; //[60 - 119] in firmware
                            angle[i][j * 20 + k * 2 + 1] = angleDatas.ElementAt(i).Sensors[j].Blobs[k].ExitAngle; //[0 - 59] in firmware
                            angleEx[i][j * 20 + k * 2 + 1] = angleDatas.ElementAt(i).Sensors[j].Blobs[k].Transparency; //[60 - 119] in firmware
                        }
                        else
                        {
                            angle[i][j * 20 + k * 2] = 0; //[0 - 59] => left angle camera 0, right angle camera 0, left angle camera 1, right angle camera 1
                            angleEx[i][j * 20 + k * 2] = 0; //[60 - 119] in firmware
                            angle[i][j * 20 + k * 2 + 1] = 0; //[0 - 59] in firmware
                            angleEx[i][j * 20 + k * 2 + 1] = 0; //[60 - 119] in firmware
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts the ticked rows of the current tab's list; on the Result tab it leaves 0.
        /// NumSelected is reset first, so it briefly reads 0 during a recount.
        /// </summary>
        private void UpdateNumSelected()
        {
            NumSelected = 0;

            if (SelectedTabIndex == (int)TabIndex.Angle)
            {
                for (int i = 0; i < AngleInjectionData.Count; i++)
                {
                    if (AngleInjectionData[i].AngleSelected == true)
                    {
                        NumSelected++;
                    }
                }
            }
            else if (SelectedTabIndex == (int)TabIndex.LED)
            {
                for (int i = 0; i < LEDInjectionData.Count; i++)
                {
                    if (LEDInjectionData[i].Selected == true)
                    {
                        NumSelected++;
                    }
                }
            }
        }

        /// <summary>
        /// Turns the device's injection log on and starts a five-second countdown that disables the
        /// gated commands. Ticks decrement once per second. Example: starting at 5, the fifth tick
        /// reaches 0 and the sixth ends the sequence. The device log and the monitor log then go
        /// off, if the counter is still 0.
        /// </summary>
        private void InjectionLogStartTimeout()
        {
            if (this.monitor?.Device != null)
            {
                this.monitor.Device.DataInjectionLogOn = true;

                // 5 second timeout before LogOn is set to false
                this.TimerObsTimeoutSec = 5;
                // Any earlier countdown is disposed first, so only one timer decrements the
                // counter.
                timerObs?.Dispose();
                timerObs = null;
                timerObs = Observable.Interval(TimeSpan.FromSeconds(1))
                                .TakeWhile(_ => this.TimerObsTimeoutSec > 0)
                                .ObserveOn(RxApp.MainThreadScheduler)
                                .Subscribe(x =>
                                            {
                                                this.TimerObsTimeoutSec--;
                                            },
                                            () =>
                                            {
                                                if (this.TimerObsTimeoutSec == 0)
                                                {
                                                    this.monitor.Device.DataInjectionLogOn = false;
                                                    this.monitor.LogOn = false;
                                                }
                                            });
            }
        }

        /// <summary>
        /// Reads the device's data-injection setup and copies the frame limits, ready flags,
        /// playback state and playback index into properties. If the device is missing, the read
        /// fails or the reply is unsuccessful, limits drop to 0 and both ready flags go false,
        /// while PlaybackModeEnabled and PlaybackIndex keep their values.
        /// </summary>
        public async Task RequeryDataInjectionConfig()
        {
            if (this.monitor?.Device != null)
            {
                try
                {
                    var dataInjectionConfig = await this.monitor.Device.GetDataInjectionSetupAsync();

                    if (dataInjectionConfig.Successful)
                    {
                        // max number of frames each can hold
                        this.AngleInjectionFrameLimit = dataInjectionConfig.Data.AngleInjectionFrameLimit;
                        this.LEDInjectionFrameLimit = dataInjectionConfig.Data.LEDInjectionFrameLimit;

                        // data exists and is configured to be used for injection
                        this.AngleInjectionPlaybackReady = dataInjectionConfig.Data.AnglePlaybackDataState == 1;
                        this.LEDInjectionPlaybackReady = dataInjectionConfig.Data.LEDPlaybackDataState == 1;

                        // injection playback is currently running
                        this.PlaybackModeEnabled = dataInjectionConfig.Data.PlaybackDataState != (byte)PlaybackTypes.None;
                        // for angle
                        if (dataInjectionConfig.Data.PlaybackDataState == (byte)PlaybackTypes.Angle)
                        {
                            this.AllowAngleDataInjection = true;

                            if (this.BufferService.Mode != PlayMode.AnglePlayback)
                            {
                                await this.BufferService.SetPlaybackMode(PlayMode.AnglePlayback);
                            }
                        }
                        else if (dataInjectionConfig.Data.PlaybackDataState == (byte)PlaybackTypes.LED)
                        {
                            // LED playback also sets the angle allow flag, so UpdateSelectionData
                            // loads both lists afterwards.
                            this.AllowAngleDataInjection = true;
                            this.AllowLEDDataInjection = true;

                            if (this.BufferService.Mode != PlayMode.LEDPlayback)
                            {
                                await this.BufferService.SetPlaybackMode(PlayMode.LEDPlayback);
                            }
                        }

                        // The device's index replaces the local one, including any value
                        // SendPlayback clamped before writing.
                        this.PlaybackIndex = dataInjectionConfig.Data.PlaybackDataIndex;
                    }
                    else
                    {
                        // can not access data injection config

                        this.AngleInjectionFrameLimit = 0;
                        this.LEDInjectionFrameLimit = 0;
                        this.AngleInjectionPlaybackReady = false;
                        this.LEDInjectionPlaybackReady = false;
                    }
                }
                catch
                {
                    // requted injection data setup failed

                    this.AngleInjectionFrameLimit = 0;
                    this.LEDInjectionFrameLimit = 0;
                    this.AngleInjectionPlaybackReady = false;
                    this.LEDInjectionPlaybackReady = false;
                }
            }
            else
            {
                // monitor or device not ready to request (not connected / not started)

                this.AngleInjectionFrameLimit = 0;
                this.LEDInjectionFrameLimit = 0;
                this.AngleInjectionPlaybackReady = false;
                this.LEDInjectionPlaybackReady = false;
            }
        }

        #region Properties
        /// <summary>
        /// Resolved once from the Splat locator in the constructor; every playback mode switch and
        /// buffer sync goes through it.
        /// </summary>
        public VisualizationBufferService BufferService { get; private set; }
        public bool DeviceConnected
        {
            get => deviceConnected;
            private set => this.RaiseAndSetIfChanged(ref deviceConnected, value);
        }
        public bool FirmwareSupported
        {
            get => firmwareSupported;
            set => this.RaiseAndSetIfChanged(ref firmwareSupported, value);
        }
        /// <summary>
        /// A byte, so indexes run from 0 to 255 and each frame's index is written as a single byte.
        /// </summary>
        public byte PlaybackIndex
        {
            get { return playbackIndex; }
            set => this.RaiseAndSetIfChanged(ref playbackIndex, value);
        }

        /// <summary>
        /// Replacing the list re-routes the ItemChanged subscription, but change tracking on the
        /// new list has to be enabled by whoever assigns it.
        /// </summary>
        public ReactiveList<AngleData> AngleInjectionData
        {
            get => angleInjectionData;
            set => this.RaiseAndSetIfChanged(ref angleInjectionData, value);
        }

        public ReactiveList<LedData> LEDInjectionData
        {
            get => ledInjectionData;
            set => this.RaiseAndSetIfChanged(ref ledInjectionData, value);
        }

        public string TouchResponsePacket
        {
            get => touchResponsePacket;
            set => this.RaiseAndSetIfChanged(ref touchResponsePacket, value);
        }

        /// <summary>
        /// Compared against TabIndex values; setting it recounts ticks and can move the buffer
        /// selection.
        /// </summary>
        public int SelectedTabIndex
        {
            get => selectedTabIndex;
            set => this.RaiseAndSetIfChanged(ref selectedTabIndex, value);
        }

        public ReactiveList<SensorAngleData> AngleResponseData
        {
            get => angleResponseData;
            set => this.RaiseAndSetIfChanged(ref angleResponseData, value);
        }

        /// <summary>
        /// Gates whether device reports are rendered and, together with TimerObsTimeoutSec, whether
        /// the send commands can execute.
        /// </summary>
        public bool PlaybackModeEnabled
        {
            get => playbackModeEnabled;
            set => this.RaiseAndSetIfChanged(ref playbackModeEnabled, value);
        }

        public int NumSelected
        {
            get => numSelected;
            set => this.RaiseAndSetIfChanged(ref numSelected, value);
        }

        /// <summary>
        /// Counts down from 5 during InjectionLogStartTimeout; any non-zero value disables the
        /// gated commands.
        /// </summary>
        public int TimerObsTimeoutSec
        {
            get => timerObsTimeoutSec;
            set => this.RaiseAndSetIfChanged(ref timerObsTimeoutSec, value);
        }

        /// <summary>
        /// Read by UpdateSelectionData to decide which lists to load; RequeryDataInjectionConfig
        /// sets them when the device reports a running playback.
        /// </summary>
        public bool AllowAngleDataInjection
        {
            get => allowAngleDataInjection;
            set => this.RaiseAndSetIfChanged(ref allowAngleDataInjection, value);
        }

        public bool AllowLEDDataInjection
        {
            get => allowLEDDataInjection;
            set => this.RaiseAndSetIfChanged(ref allowLEDDataInjection, value);
        }

        public bool AllowAngleDataInjectionVisual
        {
            get => allowAngleDataInjectionVisual;
            set => this.RaiseAndSetIfChanged(ref allowAngleDataInjectionVisual, value);
        }

        public bool AllowLEDDataInjectionVisual
        {
            get => allowLEDDataInjectionVisual;
            set => this.RaiseAndSetIfChanged(ref allowLEDDataInjectionVisual, value);
        }

        /// <summary>
        /// Maximum frames the device accepts for injection; SendAngle and SendLED trim the
        /// selection to it.
        /// </summary>
        public byte AngleInjectionFrameLimit
        {
            get => angleInjectionFrameLimit;
            set => this.RaiseAndSetIfChanged(ref angleInjectionFrameLimit, value);
        }

        public byte LEDInjectionFrameLimit
        {
            get => ledInjectionFrameLimit;
            set => this.RaiseAndSetIfChanged(ref ledInjectionFrameLimit, value);
        }

        public int SelectedAngleInjectionDataIndex
        {
            get => selectedAngleInjectionDataIndex;
            set => this.RaiseAndSetIfChanged(ref selectedAngleInjectionDataIndex, value);
        }

        public int SelectedLEDInjectionDataIndex
        {
            get => selectedLEDInjectionDataIndex;
            set => this.RaiseAndSetIfChanged(ref selectedLEDInjectionDataIndex, value);
        }

        /// <summary>
        /// True when the device reports value 1 for the corresponding data state; ClearData acts
        /// only when the current tab's flag is set.
        /// </summary>
        public bool AngleInjectionPlaybackReady
        {
            get => angleInjectionPlaybackReady;
            set => this.RaiseAndSetIfChanged(ref angleInjectionPlaybackReady, value);
        }

        public bool LEDInjectionPlaybackReady
        {
            get => ledInjectionPlaybackReady;
            set => this.RaiseAndSetIfChanged(ref ledInjectionPlaybackReady, value);
        }
        #endregion Properties

        #region Commands
        public ReactiveCommand<Unit, Unit> SendAngle
        {
            get;
            protected set;
        }

        public ReactiveCommand<Unit, Unit> SendLED
        {
            get;
            protected set;
        }

        public ReactiveCommand<Unit, Unit> SendPlayback
        {
            get;
            protected set;
        }

        /// <summary>
        /// Takes a flag that is true for a user press; only then is the buffer's earlier mode
        /// restored.
        /// </summary>
        public ReactiveCommand<bool, Unit> StopPlayback
        {
            get;
            protected set;
        }

        public ReactiveCommand<Unit, Unit> SendIncrement
        {
            get;
            protected set;
        }

        public ReactiveCommand<Unit, Unit> SendDecrement
        {
            get;
            protected set;
        }

        public ReactiveCommand<Unit, Unit> ClearResponse
        {
            get;
            protected set;
        }

        public ReactiveCommand<Unit, Unit> ClearData
        {
            get;
            protected set;
        }

        public ReactiveCommand<Unit, Unit> RefreshNumSelected
        {
            get;
            protected set;
        }
        #endregion Commands

        /// <summary>
        /// Stops playback with false, so the buffer's mode is left alone, then disposes the device
        /// report subscriptions before the view model's own subscriptions and commands.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // turn off playback mode when tab is closed
            this.StopPlayback.Execute(false);

            this.deviceDisposables.Dispose();
            this.disposables.Dispose();
            base.Dispose(disposing);
        }
    }
}
