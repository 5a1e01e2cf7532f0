using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Reflection;
using System.Threading.Tasks;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Upgrade.ViewModels;
using SelbeVio.Services;
using SelbeVio.Upgrade;
using Xunit;

namespace SelbeVio.Tests
{
  /// <summary>
  /// The Upgrade tab (008) over SelbeVioDeviceDFU. UpgradeViewModel builds a WPF PackIcon, so
  /// the tests drive what it drives: the select-devices view model, the DFU service with the
  /// tab's DFU texts, and the observables UpgradeViewModel takes its progress and errors from.
  /// </summary>
  public class UpgradeTests
  {
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    /// <summary>
    /// The device service as SelbeVioDeviceDFU uses it (SelbeVioService finds devices through
    /// SetupAPI, which Linux lacks): it lists the given frames, none of which answers when opened.
    /// </summary>
    public class DeviceServiceProxy : DispatchProxy
    {
      public readonly List<SelbeVioDeviceInfo> Devices = new List<SelbeVioDeviceInfo>();

      protected override object Invoke(MethodInfo method, object[] args)
      {
        switch (method.Name)
        {
          case "get_HidDevices": return Devices.ToList();
          case "get_DfuDevices": return new List<SelbeVioDeviceInfo>();
          case "get_DeviceInsertedObservable":
          case "get_DeviceRemovedObservable": return Observable.Never<SelbeVioDeviceInfo>();
          case "GetDeviceAsync": return Task.FromResult<ISelbeVioDevice>(null);
          default: throw new NotSupportedException(method.Name);
        }
      }
    }

    private static ISelbeVioService Service(params SelbeVioDeviceInfo[] devices)
    {
      var service = DispatchProxy.Create<ISelbeVioService, DeviceServiceProxy>();
      ((DeviceServiceProxy)(object)service).Devices.AddRange(devices);
      return service;
    }

    private static SelbeVioDeviceInfo Frame(string path, string name)
    {
      return new SelbeVioDeviceInfo(path, name, DeviceMode.Normal, new SelbeVioVersion(1, 0), "SN0001", "SelbeVio");
    }

    /// <summary>
    /// The DFU service with the tab's texts and an opened firmware file for the model named.
    /// DFUFile reads through kernel32's ReadFile, which Linux lacks, so the file is handed to the
    /// service already read.
    /// </summary>
    private static SelbeVioDeviceDFU Dfu(ISelbeVioService service, string targetName)
    {
      var dfu = new SelbeVioDeviceDFU(service, null) { Text = new UpgradeViewModel.SelbeVioTranslatedDFUText() };
      var target = new DFUTarget();
      typeof(DFUTarget).GetProperty(nameof(DFUTarget.Name)).SetValue(target, targetName);
      var file = new DFUFile();
      file.Targets.Add(target);
      typeof(SelbeVioDeviceDFU).GetField("file", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(dfu, file);
      return dfu;
    }

    [Fact]
    public async Task ChosenDevice_UpgradeRunsThroughDfu_ProgressThenFailedStepReachObservers()
    {
      var service = Service(Frame("hid#touch24#1", "TOUCH24"), Frame("hid#other32#1", "OTHER32"));
      using var dfu = Dfu(service, "TOUCH24");
      using var select = new UpgradeSelectDevicesViewModel(dfu, "HID#TOUCH24#1");

      // The selected frame matches the file and starts chosen; the other model cannot be.
      var touch = select.UpgradeInfo.Devices.Single(d => d.DeviceName == "TOUCH24");
      var other = select.UpgradeInfo.Devices.Single(d => d.DeviceName == "OTHER32");
      Assert.Equal((UpgradeStatus.Ready, true), (touch.UpgradeStatus, touch.Upgrade));
      Assert.Equal((UpgradeStatus.Mismatch, false), (other.UpgradeStatus, other.Upgrade));

      var progress = new List<UpgradeProgress>();
      using var sub = dfu.UpgradeProgressObservable.Subscribe(p => { lock (progress) progress.Add(p); });
      var error = dfu.UpgradeErrorObservable.FirstAsync().Timeout(Wait).ToTask();
      var running = dfu.UpgradeRunningObservable.Where(r => !r).Skip(1).FirstAsync().Timeout(Wait).ToTask();

      await dfu.LaunchUpgradeAsync(select.UpgradeInfo);
      var e = await error;
      await running;

      // The first step sends the frame into DFU mode; progress shows it with the tab's texts.
      var first = progress.First();
      Assert.Equal("hid#touch24#1", first.DevicePath);
      Assert.Equal(LocalizationProviderHelper.GetFormattedText("DfuText_UpgradeMasterForDevice2", "TOUCH24"), first.DeviceActivity);
      Assert.Equal(LocalizationProviderHelper.GetText("DfuText_SendAppDetachOperation"), first.StepActivity);
      Assert.DoesNotContain(progress, p => p.DevicePath == "hid#other32#1");

      // The frame does not answer, so that step fails and the error says where and why.
      Assert.Equal("hid#touch24#1", e.DevicePath);
      Assert.Equal(UpgradeState.DetachToDfu, e.UpgradeState);
      Assert.Equal((UpgradeRequest.SendAppDetach, UpgradeRequest.SendAppDetach), (e.MainRequest, e.SubRequest));
      Assert.Equal(DeviceError.DeviceRefused, e.DeviceError);
      Assert.Equal(LocalizationProviderHelper.GetText("DfuText_SendAppDetachFailed"), e.DeviceErrorMessage);
      Assert.NotEmpty(e.DeviceErrorMessage);
    }

    [Fact]
    public async Task NoDevice_ListIsEmpty_AndUpgradeReportsNoDevices()
    {
      using var dfu = Dfu(Service(), "TOUCH24");
      using var select = new UpgradeSelectDevicesViewModel(dfu, "hid#touch24#1");

      // An empty list is what the command line upgrade reports as "device not detected".
      Assert.Empty(select.UpgradeInfo.Devices);

      var error = dfu.UpgradeErrorObservable.FirstAsync().Timeout(Wait).ToTask();
      await dfu.LaunchUpgradeAsync(select.UpgradeInfo);
      var e = await error;

      Assert.Equal(DeviceError.NotFound, e.DeviceError);
      Assert.Equal(LocalizationProviderHelper.GetText("DfuText_UpgradeNoDevices"), e.DeviceErrorMessage);
      Assert.NotEmpty(e.DeviceErrorMessage);
    }

    [Fact]
    public async Task FirmwareFileThatCannotBeOpened_IsReported_AndNoUpgradeCanLaunch()
    {
      using var dfu = new SelbeVioDeviceDFU(Service(), null);
      var canLaunch = new List<bool>();
      using var sub = dfu.CanLaunchUpgradeObservable.Subscribe(canLaunch.Add);

      var invalid = Path.Combine(Path.GetTempPath(), $"upgrade-{Guid.NewGuid():N}.dfu");
      File.WriteAllBytes(invalid, new byte[64]);
      try
      {
        var bad = await dfu.OpenUpgradeFileAsync(invalid);
        var missing = await dfu.OpenUpgradeFileAsync(invalid + ".missing");

        Assert.True(bad.Failed);
        Assert.Equal(nameof(DFUFileError.InvalidFile), bad.ErrorString);
        Assert.True(missing.Failed);
        Assert.Equal(nameof(DFUFileError.OpenFailed), missing.ErrorString);
        Assert.DoesNotContain(true, canLaunch);
      }
      finally
      {
        File.Delete(invalid);
      }
    }
  }
}
