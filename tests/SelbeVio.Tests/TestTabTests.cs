using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Reflection;
using System.Threading.Tasks;
using HidLibrary;
using ReactiveUI;
using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Diagnostics.ViewModels;
using SelbeVio.Dashboard.Test.ViewModels;
using SelbeVio.Services;
using Xunit;

namespace SelbeVio.Tests
{
  /// <summary>
  /// The Test tab (007) over stand-in devices, through the device monitor as the program joins
  /// them. The tap, draw and visibility tests and the test report need WPF types (Point, Thickness,
  /// Brush, DependencyObject) in their own view models and are followed through the code instead.
  /// </summary>
  public class TestTabTests : IDisposable
  {
    private const int ReportLength = 64;

    private readonly string root = Path.Combine(Path.GetTempPath(), "SelbeVioTestTab" + Guid.NewGuid().ToString("N"));
    private readonly List<StandInHidDevice> plugged = new List<StandInHidDevice>();
    private readonly Selection selection = new Selection();
    private readonly ReactiveDeviceMonitor monitor;

    public TestTabTests()
    {
      // Media for the Touch24 frame with firmware 1.00: two sensor bars of version 2.03.
      var media = Path.Combine(root, "Media", "1.00");
      Directory.CreateDirectory(media);
      File.WriteAllText(Path.Combine(media, "Touch24_config.xml"),
        "<DeviceSettings><VersionNumber>1.00</VersionNumber><ScreenWidth>400</ScreenWidth><ScreenHeight>300</ScreenHeight>" +
        "<TestTimeout>30</TestTimeout><Slaves><SlavesNumber>2</SlavesNumber><VersionNumber Major=\"2\" Minor=\"3\" /></Slaves></DeviceSettings>");
      File.WriteAllText(Path.Combine(media, "Touch24.xml"),
        "<DeviceSettings><SensorBar Id=\"0\"><Camera Id=\"0\"><Led Id=\"0\" Visible=\"true\" Value=\"100\" /></Camera></SensorBar></DeviceSettings>");
      var data = new DeviceDataService();
      Assert.True(data.Open(root, "Media").Successful);

      monitor = new ReactiveDeviceMonitor(selection, data, new ScreenUnitConverter(), true);
    }

    public void Dispose()
    {
      monitor.Dispose();
      foreach (var hid in plugged)
        StandInHidDevices.Remove(hid);
      Directory.Delete(root, true);
    }

    private static byte[] Report(params byte[] bytes)
    {
      var report = new byte[ReportLength];
      Array.Copy(bytes, report, bytes.Length);
      return report;
    }

    /// <summary>
    /// Plugs in a Touch24 stand-in reporting the firmware version (BCD) and opens it.
    /// </summary>
    private (StandInHidDevice Hid, SelbeVioDeviceInfo Info, ISelbeVioDevice Device) PlugIn(int version)
    {
      var hid = new StandInHidDevice("hid#vid_2453&pid_0100#testtab" + Guid.NewGuid().ToString("N"), version) { ProductName = "Touch24" };
      StandInHidDevices.Add(hid);
      plugged.Add(hid);
      var device = new SelbeVioDevice(hid, Path.GetTempPath());
      Assert.True(device.OpenDevice());
      var info = new SelbeVioDeviceInfo(hid.DevicePath, device.Name, DeviceMode.Normal, device.Version, device.Serial, string.Empty);
      return (hid, info, device);
    }

    /// <summary>
    /// Selects the device and waits until the monitor holds it with its configuration.
    /// </summary>
    private async Task Select(SelbeVioDeviceInfo info, ISelbeVioDevice device)
    {
      selection.Select(info, device);
      await monitor.WhenAnyValue(m => m.Device, m => m.DeviceConfiguration, (d, c) => d == device && c != null)
        .FirstAsync(ready => ready).Timeout(TimeSpan.FromSeconds(5));
    }

    [Fact]
    public async Task VersionTest_PassesOnTheMediaVersionAndFailsOnAnother()
    {
      var test = new VersionTestViewModel(monitor, null);

      var frame = PlugIn(0x0100);
      await Select(frame.Info, frame.Device);
      await test.StartCommand.Execute(true);
      Assert.Equal(TestStatus.Passed, test.Status);
      Assert.Equal(LocalizationProviderHelper.GetText("Passed"), test.Message);

      // Firmware 1.02 reads the 1.00 media, which expects 1.00.
      var newer = PlugIn(0x0102);
      await Select(newer.Info, newer.Device);
      var complete = test.Complete.FirstAsync().ToTask();
      await test.StartCommand.Execute(true);
      Assert.False(await complete);
      Assert.Equal(TestStatus.Failed, test.Status);
      Assert.Equal(LocalizationProviderHelper.GetFormattedText("TestDeviceVersionFailed", monitor.MediaConfiguration.Version), test.Message);

      // No device: no configuration to test against.
      selection.Select(null, null);
      await test.StartCommand.Execute(true);
      Assert.Equal(LocalizationProviderHelper.GetText("TestConfigMissing"), test.Message);
    }

    [Fact]
    public async Task BurnInTest_RebootsForEachCycleAndFailsCyclesWhoseFrameComesBackChanged()
    {
      var frame = PlugIn(0x0100);
      await Select(frame.Info, frame.Device);
      frame.Hid.SetFeatureReport(Report((byte)InFeatureReport.Revision_Number, 1, 5));
      var reboots = 0;
      frame.Hid.FeatureReportWritten += report =>
      {
        if (report[0] != (byte)OutFeatureReport.Reboot)
          return;
        // The frame restarts: it leaves the selection and comes back on its path, from the fourth
        // reboot on with another revision.
        if (++reboots >= 4)
          frame.Hid.SetFeatureReport(Report((byte)InFeatureReport.Revision_Number, 1, 6));
        Task.Run(() =>
        {
          selection.Select(null, null);
          selection.Select(frame.Info, frame.Device);
        });
      };
      var service = DispatchProxy.Create<ISelbeVioService, Service>();
      ((Service)(object)service).Devices[frame.Info.DevicePath] = frame.Device;
      var settings = new DashboardSettings();
      settings.Test.TimeoutSeconds = 5;
      var test = new BurnInTestViewModel(monitor, service, selection, settings) { Cycles = 2 };
      var running = test.WhenAnyValue(t => t.RunningBurnInTest).Replay();
      running.Connect();

      await test.StartCommand.Execute(true);

      Assert.Equal(TestStatus.Passed, test.Status);
      Assert.Equal((2, 2, 0), (reboots, test.PassedCycles, test.FailedCycles));
      Assert.Equal(new[] { false, true, false }, running.Take(3).ToEnumerable());

      test.Cycles = 3;
      await test.StartCommand.Execute(true);

      Assert.Equal(TestStatus.Failed, test.Status);
      Assert.Equal((5, 1, 2), (reboots, test.PassedCycles, test.FailedCycles));
      Assert.Equal(LocalizationProviderHelper.GetFormattedText("BurnInCyclesFailed", 2, 3), test.Message);
    }

    /// <summary>
    /// The device selection the Home tab makes, here set by the test.
    /// </summary>
    private sealed class Selection : ReactiveObject, ISelbeVioSelection
    {
      private readonly BehaviorSubject<SelbeVioDeviceInfo> info = new BehaviorSubject<SelbeVioDeviceInfo>(null);
      private readonly BehaviorSubject<ISelbeVioDevice> device = new BehaviorSubject<ISelbeVioDevice>(null);

      public bool LockSelection { get; set; }
      public IObservable<SelbeVioDeviceInfo> CurrentInfoObservable => info;
      public IObservable<ISelbeVioDevice> CurrentDeviceObservable => device;
      public SelbeVioDeviceInfo CurrentInfo => info.Value;
      public ISelbeVioDevice CurrentDevice => device.Value;

      public bool SelectDevice(Func<SelbeVioDeviceInfo, bool> deviceSelector) => throw new NotSupportedException();

      public void Select(SelbeVioDeviceInfo newInfo, ISelbeVioDevice newDevice)
      {
        // Info first, like the Home tab, so a device subscriber reads the matching info.
        info.OnNext(newInfo);
        device.OnNext(newDevice);
        this.RaisePropertyChanged(nameof(CurrentDevice));
      }
    }

    /// <summary>
    /// The device service hands out the opened devices by path; nothing else is asked of it here.
    /// </summary>
    public class Service : DispatchProxy
    {
      public readonly Dictionary<string, ISelbeVioDevice> Devices = new Dictionary<string, ISelbeVioDevice>(StringComparer.OrdinalIgnoreCase);

      protected override object Invoke(MethodInfo targetMethod, object[] args)
      {
        if (targetMethod.Name == nameof(ISelbeVioService.GetDevice))
          return Devices.TryGetValue((string)args[0], out var device) ? device : null;
        throw new NotSupportedException(targetMethod.Name);
      }
    }
  }
}
