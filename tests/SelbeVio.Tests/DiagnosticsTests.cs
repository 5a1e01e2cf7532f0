using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using HidLibrary;
using ReactiveUI;
using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Core.Events;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Diagnostics;
using SelbeVio.Dashboard.Core.Models;
using SelbeVio.Dashboard.Diagnostics.ViewModels;
using SelbeVio.Models;
using SelbeVio.Services;
using Splat;
using Xunit;
using static SelbeVio.Tests.TestDevice;

namespace SelbeVio.Tests
{
    // Jobs of SelbeVio.Dashboard.Diagnostics that run without WPF: the device monitor over the
    // stand-in HID device, cameras, sensor bars and LED bars. The device configuration with its
    // LED ratings and summary, the LED data window and the visualizer hold WPF brushes, colours
    // and controls, so those paths are followed through the code instead.
    public class DiagnosticsTests
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

        // Stands in for the Home tab (002's HomeViewModel): it publishes the info, then the device
        // the service hands out, whenever the stand-in HID device given to it is plugged in or
        // pulled out.
        private sealed class StandInSelection : ReactiveObject, ISelbeVioSelection, IDisposable
        {
            private readonly StandInHidDevice hid;
            private readonly Subject<SelbeVioDeviceInfo> infos = new Subject<SelbeVioDeviceInfo>();
            private readonly Subject<ISelbeVioDevice> devices = new Subject<ISelbeVioDevice>();
            private bool lockSelection;
            private SelbeVioDeviceInfo currentInfo;
            private ISelbeVioDevice currentDevice;

            // Where the device writes its logs.
            public string ApplicationPath = Path.GetTempPath();

            public StandInSelection(StandInHidDevice hid)
            {
                this.hid = hid;
                StandInHidDevices.Added += OnAdded;
                StandInHidDevices.Removed += OnRemoved;
            }

            public bool LockSelection
            {
                get => lockSelection;
                set => this.RaiseAndSetIfChanged(ref lockSelection, value);
            }

            public IObservable<SelbeVioDeviceInfo> CurrentInfoObservable => infos;
            public IObservable<ISelbeVioDevice> CurrentDeviceObservable => devices;

            public SelbeVioDeviceInfo CurrentInfo
            {
                get => currentInfo;
                private set => this.RaiseAndSetIfChanged(ref currentInfo, value);
            }

            public ISelbeVioDevice CurrentDevice
            {
                get => currentDevice;
                private set => this.RaiseAndSetIfChanged(ref currentDevice, value);
            }

            public bool SelectDevice(Func<SelbeVioDeviceInfo, bool> deviceSelector) => false;

            public void Publish(SelbeVioDeviceInfo info, ISelbeVioDevice device)
            {
                CurrentInfo = info;
                CurrentDevice = device;
                infos.OnNext(info);
                devices.OnNext(device);
            }

            private void OnAdded(StandInHidDevice added)
            {
                if (added != hid) return;
                var device = TestDevice.FromService(added, ApplicationPath);
                Publish(new SelbeVioDeviceInfo(added.DevicePath, "Touch24", DeviceMode.Normal, new SelbeVioVersion(1, 0), "SN-0042", "SelbeVio"), device);
            }

            private void OnRemoved(StandInHidDevice removed)
            {
                if (removed != hid) return;
                var device = CurrentDevice;
                Publish(null, null);
                device?.Dispose();
            }

            public void Dispose()
            {
                StandInHidDevices.Added -= OnAdded;
                StandInHidDevices.Removed -= OnRemoved;
                StandInHidDevices.Remove(hid);
            }
        }

        private static ReactiveDeviceMonitor NewMonitor(ISelbeVioSelection selection)
        {
            return new ReactiveDeviceMonitor(selection, new DeviceDataService(), new ScreenUnitConverter(), false);
        }

        private static Task<T> WhenValue<T>(IObservable<T> values, Func<T, bool> until)
        {
            // The test goes on off the thread that sent the value: the device's reader, which
            // disposing the device waits for.
            return values.Where(until).FirstAsync().Timeout(Wait).ToTask(TaskPoolScheduler.Default);
        }

        [Fact]
        public async Task Monitor_TakesUpDeviceThatAppearsAndDropsItWhenItGoes()
        {
            var hid = new StandInHidDevice();
            using (var selection = new StandInSelection(hid))
            using (var monitor = NewMonitor(selection))
            {
                var published = monitor.DeviceObservable.Replay();
                // The configurations the selected device hands to the monitor, listened to before
                // the monitor listens: the model it builds from them holds WPF brushes, which do
                // not load here, and that failure keeps the report from any later listener.
                var configurations = selection.WhenAnyValue(s => s.CurrentDevice).Where(d => d != null).Select(d => d.DeviceConfigurationObservable).Switch().Replay();
                using (published.Connect())
                using (configurations.Connect())
                {
                    Assert.Null(monitor.Device);
                    Assert.Equal(LogDataState.Off, monitor.LogState);

                    StandInHidDevices.Add(hid);
                    var device = await WhenValue(published, d => d != null);

                    Assert.Same(selection.CurrentDevice, device);
                    Assert.Same(device, monitor.Device);
                    Assert.Equal(hid.DevicePath, device.DevicePath);
                    Assert.Equal("Touch24", monitor.DeviceName);
                    Assert.Equal(DeviceType.Hid, monitor.DeviceType);
                    Assert.Equal(ConnectionType.HID, monitor.DeviceConnectionType);
                    Assert.NotNull(monitor.DeviceSettings);
                    // The setup request goes out once the report handlers are subscribed; the
                    // first configuration the monitor gets is the one the device's answer fills:
                    // 4 bars of 3 cameras, 11 of them active.
                    await WhenValue(Observable.Interval(TimeSpan.FromMilliseconds(20)).Select(_ => hid.FeatureReportsWritten.Count), c => c > 0);
                    Assert.Equal((byte)OutFeatureReport.Setup, hid.FeatureReportsWritten[0][0]);
                    hid.EnqueueInputReport(Report((byte)InputReport.SetupData, 0x02, 2, 4, 3, 20, 10, 3, 1, 1, 1, 1, 0, 1, 1, 1, 1, 1, 1, 1));
                    var configuration = await WhenValue(configurations, c => true);
                    Assert.Equal(11, configuration.ActiveCameras);
                    Assert.Equal(4, configuration.SensorBars.Count);

                    // Touches reach the monitor.
                    var frame = WhenValue(monitor.TouchFrameReportObservable, f => true);
                    hid.EnqueueInputReport(TouchReport(0x0800, 0x0400, 0x8123));
                    Assert.Equal(2048 / 4095.0, (await frame)[0].X, 6);

                    StandInHidDevices.Remove(hid);
                    await WhenValue(published.Skip(1), d => d == null);

                    Assert.Null(monitor.Device);
                    Assert.Null(monitor.DeviceSettings);
                    Assert.Equal(DeviceType.None, monitor.DeviceType);
                    Assert.Null(monitor.DeviceConnectionType);
                    Assert.Equal(LogDataState.Unavailable, monitor.LogState);
                }
            }
        }

        [Fact]
        public void Monitor_ShowsSelectedDeviceIdentityAndNamesItsLedExport()
        {
            using (var selection = new StandInSelection(new StandInHidDevice()))
            using (var monitor = NewMonitor(selection))
            {
                var placeholder = monitor.DeviceName;

                selection.Publish(new SelbeVioDeviceInfo("hid#1", "Touch24", DeviceMode.Normal, new SelbeVioVersion(1, 2), "SN-0042", "SelbeVio"), null);
                Assert.Equal("Touch24", monitor.DeviceName);
                Assert.Equal("1.02", monitor.DeviceVersion.ToString());
                Assert.Equal(DeviceType.Hid, monitor.DeviceType);
                Assert.Equal("Touch24_SN-0042", monitor.ExportLedFileName());

                // A serial with a character outside the allowed set, or a default one, is left out.
                selection.Publish(new SelbeVioDeviceInfo("hid#1", "Touch24", DeviceMode.Normal, new SelbeVioVersion(1, 2), "SN 42", "SelbeVio"), null);
                Assert.Equal("Touch24", monitor.ExportLedFileName());
                selection.Publish(new SelbeVioDeviceInfo("hid#1", "Touch24", DeviceMode.Normal, new SelbeVioVersion(1, 2), "0000", "SelbeVio"), null);
                Assert.True(monitor.IsDefaultSerialNumber);
                Assert.Equal("Touch24", monitor.ExportLedFileName());

                selection.Publish(new SelbeVioDeviceInfo("dfu#1", "Touch24", DeviceMode.DFU_USB, new SelbeVioVersion(1, 2), new SelbeVioVersion(3, 0)), null);
                Assert.Equal(DeviceType.Dfu, monitor.DeviceType);
                Assert.Equal("3.00", monitor.DfuVersion.ToString());

                // While the selection is locked the shown identity stays as it was.
                selection.LockSelection = true;
                selection.Publish(null, null);
                Assert.Equal(DeviceType.Dfu, monitor.DeviceType);

                selection.LockSelection = false;
                selection.Publish(null, null);
                Assert.Equal(DeviceType.None, monitor.DeviceType);
                Assert.Equal(placeholder, monitor.DeviceName);
                Assert.Equal(string.Empty, monitor.SerialNumber);
            }
        }

        [Fact]
        public async Task Monitor_GatesDeviceCommandsAndSwitchesDeviceLogging()
        {
            var hid = new StandInHidDevice();
            var folder = Path.Combine(Path.GetTempPath(), "selbevio-diag-" + Guid.NewGuid().ToString("N"));
            using (var selection = new StandInSelection(hid) { ApplicationPath = folder })
            using (var monitor = NewMonitor(selection))
            {
                var ready = false;
                using (monitor.RequestSetup.CanExecute.Subscribe(r => ready = r))
                {
                    var published = WhenValue(monitor.DeviceObservable, d => d != null);
                    StandInHidDevices.Add(hid);
                    var device = await published;

                    // A device alone is not enough: its power mode must be active or idle.
                    Assert.False(ready);
                    monitor.CurrentPowerModeActiveOrIdle = true;
                    Assert.True(ready);
                    monitor.ConfigurationInProgress = true;
                    Assert.False(ready);
                    monitor.ConfigurationInProgress = false;
                    Assert.True(ready);

                    monitor.LogOn = true;
                    Assert.True(device.LogOn);
                    Assert.Equal(LogDataState.On, monitor.LogState);
                    // A touch down and up while logging; the down's row is whole once the up
                    // has reached the monitor.
                    var frames = WhenValue(monitor.TouchFrameReportObservable.Skip(1), f => true);
                    hid.EnqueueInputReport(TouchReport(0x0800, 0x0400, 0x8123));
                    hid.EnqueueInputReport(TouchReport(0x0FFF, 0x0FFF, 0x0FFF));
                    await frames;
                    monitor.LogPostInProcess = true;
                    monitor.LogOn = false;
                    Assert.False(device.LogOn);
                    Assert.Equal(LogDataState.Processing, monitor.LogState);
                    // Logging off leaves the touches in the closed log file.
                    var log = File.ReadAllLines(Path.Combine(folder, "Logs", "log_position.csv"));
                    Assert.Contains("Touch 1 X, Touch 1 Y", log[0]);
                    Assert.Contains(",2048,1024,33059,4095,4095,4095,", log[1]);
                    monitor.LogPostInProcess = false;
                    Assert.Equal(LogDataState.Off, monitor.LogState);

                    selection.LockSelection = true;
                    Assert.False(ready);
                    selection.LockSelection = false;

                    var dropped = WhenValue(monitor.DeviceObservable, d => d == null);
                    StandInHidDevices.Remove(hid);
                    await dropped;
                    Assert.False(ready);
                }
            }
            Directory.Delete(folder, true);
        }

        [Fact]
        public async Task Monitor_ShowsLoggingOnForADeviceSelectedWhileLoggingIsOn()
        {
            var hid = new StandInHidDevice();
            var folder = Path.Combine(Path.GetTempPath(), "selbevio-diag-" + Guid.NewGuid().ToString("N"));
            using (var selection = new StandInSelection(hid) { ApplicationPath = folder })
            using (var monitor = NewMonitor(selection))
            {
                // Logging is switched on before the device is there.
                monitor.LogOn = true;
                var published = WhenValue(monitor.DeviceObservable, d => d != null);
                StandInHidDevices.Add(hid);
                var device = await published;

                Assert.True(device.LogOn);
                Assert.Equal(LogDataState.On, monitor.LogState);

                monitor.LogOn = false;
                var dropped = WhenValue(monitor.DeviceObservable, d => d == null);
                StandInHidDevices.Remove(hid);
                await dropped;
            }
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }

        /// <summary>
        /// The media folder service, except that each media configuration load waits until the
        /// test ends it; Loads holds them in call order.
        /// </summary>
        private sealed class HeldDeviceDataService : IDeviceDataService
        {
            private readonly DeviceDataService files = new DeviceDataService();
            public readonly List<TaskCompletionSource<DataServiceResult<DeviceMediaConfiguration>>> Loads = new List<TaskCompletionSource<DataServiceResult<DeviceMediaConfiguration>>>();

            public void End(int load) => Loads[load].SetResult(files.GetDeviceConfiguration("Touch24", new SelbeVioVersion(1, 0)));

            public Task<DataServiceResult<DeviceMediaConfiguration>> GetDeviceConfigurationAsync(string device, SelbeVioVersion version)
            {
                var load = new TaskCompletionSource<DataServiceResult<DeviceMediaConfiguration>>();
                Loads.Add(load);
                return load.Task;
            }

            public DataServiceResult Open(string defaultMediaPath) => files.Open(defaultMediaPath);
            public DataServiceResult Open(string baseMediaPath, string defaultMediaPath) => files.Open(baseMediaPath, defaultMediaPath);
            public DataServiceResult Close() => files.Close();
            public DataServiceResult<DeviceMediaConfiguration> GetDeviceConfiguration(string device, SelbeVioVersion version) => files.GetDeviceConfiguration(device, version);
            public DataServiceResult<DeviceSettings> GetDeviceSettings(string device, SelbeVioVersion version) => files.GetDeviceSettings(device, version);
            public DataServiceResult<DrawTestSettings> GetDrawTestSettings(string device, SelbeVioVersion version) => files.GetDrawTestSettings(device, version);
            public DataServiceResult<TapTestSettings> GetTapTestSettings(string device, SelbeVioVersion version) => files.GetTapTestSettings(device, version);
            public Task<DataServiceResult> OpenAsync(string defaultMediaPath) => files.OpenAsync(defaultMediaPath);
            public Task<DataServiceResult> OpenAsync(string baseMediaPath, string defaultMediaPath) => files.OpenAsync(baseMediaPath, defaultMediaPath);
            public Task<DataServiceResult> CloseAsync() => files.CloseAsync();
            public Task<DataServiceResult<DeviceSettings>> GetDeviceSettingsAsync(string device, SelbeVioVersion version) => files.GetDeviceSettingsAsync(device, version);
            public Task<DataServiceResult<DrawTestSettings>> GetDrawTestSettingsAsync(string device, SelbeVioVersion version) => files.GetDrawTestSettingsAsync(device, version);
            public Task<DataServiceResult<TapTestSettings>> GetTapTestSettingsAsync(string device, SelbeVioVersion version) => files.GetTapTestSettingsAsync(device, version);
        }

        /// <summary>
        /// Publishes the devices one after another (each media load still held), then ends the
        /// loads in order, and returns what the monitor published.
        /// </summary>
        private static List<ISelbeVioDevice> SwitchWhileLoading(params ISelbeVioDevice[] devices)
        {
            // With no synchronization context the monitor's awaits resume as the test ends the
            // loads, so the order below is the order they run in.
            var context = System.Threading.SynchronizationContext.Current;
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                var dds = new HeldDeviceDataService();
                using (var selection = new StandInSelection(new StandInHidDevice()))
                using (var monitor = new ReactiveDeviceMonitor(selection, dds, new ScreenUnitConverter(), false))
                {
                    var published = new List<ISelbeVioDevice>();
                    using (monitor.DeviceObservable.Subscribe(published.Add))
                    {
                        foreach (var device in devices)
                        {
                            selection.Publish(null, device);
                        }
                        for (int i = 0; i < dds.Loads.Count; i++)
                        {
                            dds.End(i);
                        }
                        Assert.Same(devices[devices.Length - 1], monitor.Device);
                    }
                    return published;
                }
            }
            finally
            {
                System.Threading.SynchronizationContext.SetSynchronizationContext(context);
            }
        }

        [Fact]
        public void Monitor_TakesUpOnlyTheLastDeviceWhenTheUserSwitchesWhileItsMediaLoads()
        {
            var hidA = new StandInHidDevice();
            var hidB = new StandInHidDevice();
            StandInHidDevices.Add(hidA);
            StandInHidDevices.Add(hidB);
            var a = FromService(hidA);
            var b = FromService(hidB);
            try
            {
                // A, then B: A's load ends after B was chosen, and only B is taken up.
                Assert.Equal(new ISelbeVioDevice[] { b }, SwitchWhileLoading(a, b));
                // A, B and back to A (the service hands out one device per path): A once.
                Assert.Equal(new ISelbeVioDevice[] { a }, SwitchWhileLoading(a, b, a));
            }
            finally
            {
                a.Dispose();
                b.Dispose();
                StandInHidDevices.Remove(hidA);
                StandInHidDevices.Remove(hidB);
            }
        }

        [Fact]
        public async Task Camera_IsReadyOnceItsLedsArriveAndSelectingItSendsThem()
        {
            var instance = Guid.NewGuid();
            var camera = new CameraViewModel(3, 2, instance) { SensorState = CameraState.Loading };
            Assert.False(await camera.SelectCamera.CanExecute.FirstAsync());

            camera.Leds.Add(new Led(0, 100, true));
            Assert.Equal(CameraState.Loading, camera.SensorState);
            camera.Leds.Add(new Led(1, 50, false));
            Assert.Equal(CameraState.Ready, camera.SensorState);
            Assert.True(camera.GetLedsReady());

            var sent = MessageBus.Current.Listen<CameraSelectedEvent>().Where(e => e.InstanceId == instance).FirstAsync().Timeout(Wait).ToTask();
            await camera.SelectCamera.Execute();
            var selected = await sent;

            Assert.Equal(3, selected.Id);
            Assert.Same(camera.Leds, selected.Leds);
            Assert.Equal(CameraState.Selected, camera.SensorState);
            // More LEDs arriving do not take the selection away.
            camera.Leds.Add(new Led(2, 10, true));
            Assert.Equal(CameraState.Selected, camera.SensorState);
        }

        [Fact]
        public void SensorBar_HoldsItsOwnCamerasAndDeselectsTheOthersWhenOneIsSelected()
        {
            using (var selection = new StandInSelection(new StandInHidDevice()))
            using (var monitor = NewMonitor(selection))
            {
                Locator.CurrentMutable.RegisterConstant<IReactiveDeviceMonitor>(monitor);
                try
                {
                    var instance = Guid.NewGuid();
                    var cameras = new ReactiveList<CameraViewModel>(Enumerable.Range(0, 12).Select(i => new CameraViewModel(i, 2, instance)));
                    var bar = new SensorBarViewModel(1, 4, cameras, Observable.Return(LedBarOrientation.FrontTopLeft), new SelbeVioVersion(1, 0), instance);

                    // Bar 1 of four cameras each holds cameras 4 to 7, listed from the top left.
                    Assert.Equal(new[] { 7, 6, 5, 4 }, bar.Cameras.Select(c => c.Id));
                    // Without a configuration of several bars there is no master to differ from.
                    Assert.True(bar.VersionMatchesMaster);

                    cameras[4].SensorState = CameraState.Unknown;
                    cameras[5].SensorState = CameraState.Ready;
                    cameras[6].SensorState = CameraState.Selected;
                    cameras[8].SensorState = CameraState.Ready;
                    MessageBus.Current.SendMessage(new CameraSelectedEvent(6, new List<Led>(), Guid.NewGuid()));
                    Assert.Equal(CameraState.Ready, cameras[5].SensorState);

                    MessageBus.Current.SendMessage(new CameraSelectedEvent(6, new List<Led>(), instance));
                    Assert.Equal(CameraState.Unknown, cameras[4].SensorState);
                    Assert.Equal(CameraState.Deselected, cameras[5].SensorState);
                    Assert.Equal(CameraState.Selected, cameras[6].SensorState);
                    Assert.Equal(CameraState.Deselected, cameras[7].SensorState);
                    Assert.Equal(CameraState.Ready, cameras[8].SensorState);
                }
                finally
                {
                    Locator.CurrentMutable.UnregisterCurrent(typeof(IReactiveDeviceMonitor));
                }
            }
        }

        [Fact]
        public void LedBar_SitsOnItsSideOfTheFrameAndHoldsItsLedRange()
        {
            var orientation = new BehaviorSubject<LedBarOrientation>(LedBarOrientation.Vertical);
            var leds = new ReactiveList<LedViewModel>();
            var bars = Enum.GetValues<LedBarZone>().Select(zone => new LedBarViewModel(0, zone, 10, 5, leds, orientation)).ToList();

            Assert.Equal(new[] { LedBarAlignment.Right, LedBarAlignment.Left, LedBarAlignment.None, LedBarAlignment.Bottom, LedBarAlignment.Top }, bars.Select(b => b.Alignment));
            orientation.OnNext(LedBarOrientation.Horizontal);
            Assert.Equal(new[] { LedBarAlignment.Top, LedBarAlignment.Bottom, LedBarAlignment.None, LedBarAlignment.Left, LedBarAlignment.Right }, bars.Select(b => b.Alignment));

            Assert.False(bars[0].ContainsLed(9));
            Assert.True(bars[0].ContainsLed(10));
            Assert.True(bars[0].ContainsLed(14));
            Assert.False(bars[0].ContainsLed(15));
        }
    }
}
