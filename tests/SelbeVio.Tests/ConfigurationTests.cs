using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using HidLibrary;
using SelbeVio.Dashboard.Configuration;
using SelbeVio.Dashboard.Configuration.ViewModels;
using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Core.Models;
using SelbeVio.Dashboard.Core.Settings;
using SelbeVio.Events;
using SelbeVio.Models;
using Xunit;

namespace SelbeVio.Tests
{
  /// <summary>
  /// Configuration (003): the settings pages over a SelbeVioDevice on the stand-in HID device,
  /// which pages the device's capabilities list, and the range rules a page enforces. The
  /// calibration screens and the tab itself need WPF types (Point, PackIcon) and are followed
  /// through the code instead.
  /// </summary>
  public class ConfigurationTests
  {
    private const byte Output = 0xF0;
    private const byte SubId = 0xF2;
    private const byte SubIdResponse = 0x40;
    private const byte SetupData = 0x03;
    private const byte ReadAck = 0x06;
    private const byte WriteAck = 0x07;

    /// <summary>
    /// A SelbeVioDevice on a stand-in answered like a device holding its settings: a settings
    /// write is stored and acknowledged, a read request is acknowledged and answered with what
    /// was stored. Version 0 is a device whose firmware is not known.
    /// </summary>
    private sealed class SettingsDevice : IDisposable
    {
      public readonly StandInHidDevice Hid;
      public readonly SelbeVioDevice Device;
      private readonly Dictionary<byte, byte[]> stored = new Dictionary<byte, byte[]>();

      public SettingsDevice(int version = 0x0100)
      {
        Hid = new StandInHidDevice("hid#vid_2453&pid_0100#config" + Guid.NewGuid().ToString("N"), version);
        Hid.FeatureReportWritten += Answer;
        StandInHidDevices.Add(Hid);
        Device = new SelbeVioDevice(Hid, Path.GetTempPath());
        Assert.True(Device.OpenDevice());
      }

      private void Answer(byte[] report)
      {
        bool read = report[0] == Output && report[1] == SubId;
        byte type = read ? report[2] : report[0] == Output ? report[1] : report[0];
        if (!read && report[0] == Output)
          lock (stored) stored[type] = report.Skip(2).ToArray();

        if (read)
        {
          byte[] fields;
          lock (stored) stored.TryGetValue(type, out fields);
          foreach (var id in new[] { type, SubIdResponse, SubId })
            Hid.SetFeatureReport(new byte[] { id, type }.Concat(fields ?? new byte[0]).ToArray());
        }

        Hid.EnqueueInputReport(new byte[] { SetupData, read ? ReadAck : WriteAck, (byte)AcknowledgeState.Success, type });
      }

      public void Dispose()
      {
        Device.Dispose();
        StandInHidDevices.Remove(Hid);
      }
    }

    [Fact]
    public async Task HoverPage_ShowsValueLoadedFromDeviceAndWritesItsEditOnApply()
    {
      using (var d = new SettingsDevice())
      {
        await d.Device.WriteCalibrationDataAsync(new CalibrationData { MinimumShadow = 30, MaximumShadow = 200 }, 2000, CancellationToken.None);
        await d.Device.WriteTouchModesDataAsync(new TouchModesData { HoverThreshold = 60 }, 2000, CancellationToken.None);

        var supports = new DeviceSupports();
        var settings = new SelbeVioSettings();
        using (var page = new HoverViewModel(supports, Observable.Return(ConfigurationViewMode.Advanced), settings))
        {
          supports.Update(d.Device);
          Assert.True(page.ShowItem);

          using (var load = new SelbeVioSettingsLoad())
            Assert.True((await load.Run(d.Device, settings, new DeviceSettings(), SelbeVioSettingsProgressType.None)).Successful);

          Assert.Equal(60, page.SelbeVioSettings.HoverThreshold);
          Assert.Equal(30, page.HoverMinimum);

          page.SelbeVioSettings.HoverThreshold = 45;
          using (var apply = new SelbeVioSettingsApply())
            Assert.True((await apply.Run(d.Device, settings, new DeviceSettings(), SelbeVioSettingsProgressType.None)).Successful);

          Assert.Equal(45, (await d.Device.ReadTouchModesDataAsync(2000, CancellationToken.None)).Data.HoverThreshold);

          // A minimum shadow raised above the threshold takes the threshold with it.
          settings.MinimumShadow = 50;
          Assert.Equal(50, page.SelbeVioSettings.HoverThreshold);
        }
      }
    }

    [Fact]
    public void Pages_AreListedOnlyForDevicesThatSupportThem()
    {
      using (var known = new SettingsDevice())
      using (var unknown = new SettingsDevice(version: 0))
      {
        var supports = new DeviceSupports();
        var mode = new System.Reactive.Subjects.BehaviorSubject<ConfigurationViewMode>(ConfigurationViewMode.Advanced);
        var settings = new SelbeVioSettings();
        using (var usbBootDelay = new USBBootDelayViewModel(supports, mode, settings))
        using (var palmRejection = new PalmRejectionViewModel(supports, mode, settings))
        using (var mouseOptions = new MouseOptionsViewModel(supports, mode, settings))
        {
          Assert.False(usbBootDelay.ShowItem);

          supports.Update(known.Device);
          Assert.True(usbBootDelay.ShowItem);
          Assert.True(palmRejection.ShowItem);
          Assert.True(mouseOptions.ShowItem);
          Assert.True(supports.RegionAllowedTouch);
          Assert.False(supports.TestFeatureReport);

          // Palm rejection is also a matter of the view mode.
          mode.OnNext(ConfigurationViewMode.Expert);
          Assert.False(palmRejection.ShowItem);
          Assert.True(usbBootDelay.ShowItem);

          // A device whose firmware is not known supports nothing, and neither does no device.
          supports.Update(unknown.Device);
          Assert.False(usbBootDelay.ShowItem);
          Assert.False(mouseOptions.ShowItem);
          supports.Update(known.Device);
          supports.Update(null);
          Assert.False(usbBootDelay.ShowItem);
          Assert.False(supports.PeekPokeMemory);
        }
      }
    }

    [Fact]
    public void LiquidPage_KeepsWaterShadowAreasInRangeAndApart()
    {
      var settings = new SelbeVioSettings { WaterShadowMinimumArea = 10, WaterShadowMaximumArea = 50 };
      using (var page = new LiquidViewModel(new DeviceSupports(), Observable.Return(ConfigurationViewMode.All), settings))
      {
        settings.WaterShadowMaximumArea = 2000;
        Assert.Equal(95, settings.WaterShadowMaximumArea);

        settings.WaterShadowMinimumArea = 1;
        Assert.Equal(2, settings.WaterShadowMinimumArea);

        // A maximum set below the minimum pulls the minimum under it.
        settings.WaterShadowMinimumArea = 40;
        settings.WaterShadowMaximumArea = 30;
        Assert.Equal(29, settings.WaterShadowMinimumArea);
        Assert.Equal(30, settings.WaterShadowMaximumArea);

        // A minimum set above the maximum pushes the maximum over it.
        settings.WaterShadowMinimumArea = 60;
        Assert.Equal(61, settings.WaterShadowMaximumArea);
      }
    }

    [Fact]
    public void PeekPage_TakesOnlyFullHexAddressesAndKeepsReadsInsideTheMemoryRegion()
    {
      using (var page = new PeekMemoryViewModel(new DeviceSupports(), Observable.Return(ConfigurationViewMode.Normal), new SelbeVioSettings()))
      {
        Assert.False(page.ValidAddress);

        // Four words are left before the end of flash at 0x08100000.
        page.PeekAddress = "080ffff0";
        Assert.True(page.ValidAddress);
        Assert.Equal(0x080FFFF0u, page.PeekAddressDecimal);
        Assert.Equal(new byte[] { 0, 1, 2, 3 }, page.SupportedNumWords);

        page.PeekAddress = "2000002";
        Assert.False(page.ValidAddress);

        // In RAM far from its end, up to eight words.
        page.PeekAddress = "20000020";
        Assert.True(page.ValidAddress);
        Assert.Equal(Enumerable.Range(0, 8).Select(i => (byte)i), page.SupportedNumWords);
        Assert.Equal(0, page.NumWords);
      }
    }
  }
}
