using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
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
using SelbeVio.Dashboard.Diagnostics.ViewModels;
using SelbeVio.Models;
using SelbeVio.Services;
using Splat;
using Xunit;

namespace SelbeVio.Tests
{
    // Jobs of SelbeVio.Dashboard.Diagnostics that run without WPF: the device monitor over the
    // stand-in HID device, cameras, sensor bars and LED bars. The device configuration with its
    // LED ratings and summary, the LED data window and the visualizer hold WPF brushes, colours
    // and controls, so those paths are followed through the code instead.
    public class DiagnosticsTests
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

        // Stands in for the Home tab (002's HomeViewModel): it publishes the info, then the device,
        // whenever the stand-in HID device given to it is plugged in or pulled out.
        private sealed class StandInSelection : ReactiveObject, ISelbeVioSelection, IDisposable
        {
            private readonly StandInHidDevice hid;
            private readonly Subject<SelbeVioDeviceInfo> infos = new Subject<SelbeVioDeviceInfo>();
            private readonly Subject<ISelbeVioDevice> devices = new Subject<ISelbeVioDevice>();
            private bool lockSelection;
            private SelbeVioDeviceInfo currentInfo;
            private ISelbeVioDevice currentDevice;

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
                var device = new SelbeVioDevice(added, Path.GetTempPath());
                Assert.True(device.OpenDevice());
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
            return values.Where(until).FirstAsync().Timeout(Wait).ToTask();
        }

        [Fact]
        public async Task Monitor_TakesUpDeviceThatAppearsAndDropsItWhenItGoes()
        {
            var hid = new StandInHidDevice();
            using (var selection = new StandInSelection(hid))
            using (var monitor = NewMonitor(selection))
            {
                var published = monitor.DeviceObservable.Replay();
                using (published.Connect())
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
                    // The setup request goes out once the report handlers are subscribed.
                    await WhenValue(Observable.Interval(TimeSpan.FromMilliseconds(20)).Select(_ => hid.FeatureReportsWritten.Count), c => c > 0);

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
    }
}
