using System;
using System.Collections.Generic;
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
using static SelbeVio.Tests.TestDevice;

namespace SelbeVio.Tests
{
  /// <summary>
  /// The Test tab (007) over stand-in frames, through its own view models. The tap and draw tests (Point, Thickness), the visibility test and its LED tallies
  /// (brushes), the test report (DependencyObject), the version comparison (the monitor's device
  /// configuration holds brushes) and the tab's run of the checked tests (TestViewModel builds a
  /// PackIcon control) need WPF types and are followed through the code instead.
  /// </summary>
  public class TestTabTests : IDisposable
  {
    private readonly List<StandInHidDevice> plugged = new List<StandInHidDevice>();
    private readonly Selection selection = new Selection();

    public void Dispose()
    {
      foreach (var hid in plugged)
        StandInHidDevices.Remove(hid);
    }

    /// <summary>
    /// Plugs in a Touch24 stand-in and takes the device the service hands out for it.
    /// </summary>
    private (StandInHidDevice Hid, SelbeVioDeviceInfo Info, ISelbeVioDevice Device) PlugIn()
    {
      var hid = new StandInHidDevice() { ProductName = "Touch24" };
      StandInHidDevices.Add(hid);
      plugged.Add(hid);
      var device = TestDevice.FromService(hid);
      var info = new SelbeVioDeviceInfo(hid.DevicePath, device.Name, DeviceMode.Normal, device.Version, device.Serial, string.Empty);
      return (hid, info, device);
    }

    [Fact]
    public async Task VersionTest_FailsWithoutAFrameToCompareAndResetsToWaiting()
    {
      // Comparing the versions needs the monitor's device configuration, whose LED ratings hold
      // WPF brushes, so that path is followed through the code instead.
      using var monitor = new ReactiveDeviceMonitor(selection, new DeviceDataService(), new ScreenUnitConverter(), false);
      var test = new VersionTestViewModel(monitor, null);
      var complete = test.Complete.FirstAsync().ToTask();
      Assert.True(await test.StartCommand.CanExecute.FirstAsync());

      await test.StartCommand.Execute(true);

      Assert.False(await complete);
      Assert.Equal((TestStatus.Failed, LocalizationProviderHelper.GetText("TestConfigMissing")), (test.Status, test.Message));
      await test.ResetCommand.Execute(true);
      Assert.Equal((TestStatus.Idle, LocalizationProviderHelper.GetText("Waiting")), (test.Status, test.Message));
    }

    [Fact]
    public async Task BurnInTest_RebootsForEachCycleAndFailsCyclesWhoseFrameComesBackChanged()
    {
      // The device monitor builds a frame's configuration with WPF brushes, and its setup request
      // (no timeout) waits for firmware the stand-in does not have, holding the frame's requests;
      // the burn-in test reads the frame from a monitor that only holds it.
      var frame = PlugIn();
      selection.Select(frame.Info, frame.Device);
      var frameMonitor = DispatchProxy.Create<IReactiveDeviceMonitor, Holder>();
      ((Holder)(object)frameMonitor).Answers["get_Device"] = frame.Device;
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
      var service = DispatchProxy.Create<ISelbeVioService, Holder>();
      ((Holder)(object)service).Answers["GetDevice " + frame.Info.DevicePath] = frame.Device;
      var settings = new DashboardSettings();
      settings.Test.TimeoutSeconds = 5;
      var test = new BurnInTestViewModel(frameMonitor, service, selection, settings) { Cycles = 2 };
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

    [Fact]
    public async Task ConfigurationTest_AbortDuringTheRunIsItsOnlyOutcome()
    {
      // A frame that does not answer: the first settings read waits its full request timeout,
      // and the user aborts meanwhile.
      var frame = PlugIn();
      selection.Select(frame.Info, frame.Device);
      var monitor = DispatchProxy.Create<IReactiveDeviceMonitor, Holder>();
      ((Holder)(object)monitor).Answers["get_DeviceSettings"] = new SelbeVio.Models.DeviceSettings();
      ((Holder)(object)monitor).Answers["get_MediaSettings"] = new SelbeVio.Models.DeviceSettings { CompilerOptionsInteger = 1 };
      var test = new ConfigurationTestViewModel(null, selection, monitor, new SelbeVio.Dashboard.Core.Models.SelbeVioSettings(), null);
      var outcomes = new List<bool>();
      using var outcome = test.Complete.Subscribe(outcomes.Add);

      var run = test.StartCommand.Execute(true).ToTask();
      Assert.Equal(TestStatus.Running, test.Status);
      await test.AbortCommand.Execute(true);
      await run;

      Assert.Equal(new[] { false }, outcomes);
      Assert.Equal((TestStatus.Failed, LocalizationProviderHelper.GetText("TestCancelled")), (test.Status, test.Message));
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
    /// Answers the members the test names (GetDevice by its path); nothing else is asked of it.
    /// </summary>
    public class Holder : DispatchProxy
    {
      public readonly Dictionary<string, object> Answers = new Dictionary<string, object>();

      protected override object Invoke(MethodInfo targetMethod, object[] args)
      {
        var key = targetMethod.Name == nameof(ISelbeVioService.GetDevice) ? targetMethod.Name + " " + args[0] : targetMethod.Name;
        return Answers.TryGetValue(key, out var answer) ? answer : throw new NotSupportedException(key);
      }
    }
  }
}
