using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using HidLibrary;
using SelbeVio.Dashboard.Core.Extensions;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Core.Models;
using SelbeVio.Dashboard.Core.Settings;
using SelbeVio.Events;
using SelbeVio.Models;
using Xunit;

namespace SelbeVio.Tests
{
  /// <summary>
  /// Core (004): the settings runs (load, apply, reset, test) over a SelbeVioDevice on the
  /// stand-in HID device, and device settings saved as XML.
  /// </summary>
  public class CoreTests
  {
    /// <summary>
    /// Every group gets nonzero values, so a group that was never written reads as zeros and
    /// differs. The mask's Bottom of 90 is a position, which the dashboard settings show as a
    /// bottom inset of 100 − 90 = 10.
    /// </summary>
    private static DeviceSettings Defaults()
    {
      return new DeviceSettings
      {
        UsbBootDelay = 3, NewTouchDelay = 4, MaximumShadow = 200, MinimumShadow = 40, FilterSize = 5,
        TouchRejectEnable = true, TouchRejectMinimumArea = 100, TouchRejectMaximumArea = 900, IdleModeFrameTime = 300,
        ScreenMaskEnable = true, ScreenMask = new ScreenMask { Left = 5, Top = 5, Right = 95, Bottom = 90 },
        StylusEnable = true, EraserEnable = true, StylusMinimumArea = 10, StylusMaximumArea = 50, EraserMinimumArea = 60, EraserMaximumArea = 400,
        StylusShadowMinimumArea = 7, EraserShadowMaximumArea = 700, IRFrequency = 2,
        WaterRejectMode = WaterRejectMode.ShadowOrWater, WaterShadowMaximumArea = 1200,
        HoverThreshold = 50, MouseDataEnable = true, WindowsTouchPipeEnable = true
      };
    }

    [Fact]
    public async Task Load_FillsSettingsAndDeviceCopyFromDevice()
    {
      using (var d = new TestDevice())
      {
        // The device holds calibration data (boot delay 9, max shadow 180, min shadow 35) and
        // stylus data written before; everything else reads as zeros.
        await d.Device.WriteCalibrationDataAsync(new CalibrationData { UsbBootDelay = 9, MaximumShadow = 180, MinimumShadow = 35 }, 2000, CancellationToken.None);
        await d.Device.WriteStylusDataAsync(new StylusData { StylusEnable = true, EraserEnable = true, StylusMaximumArea = 314 }, 2000, CancellationToken.None);

        var settings = new SelbeVioSettings();
        var deviceCopy = new DeviceSettings();
        using (var load = new SelbeVioSettingsLoad())
        {
          // Load fills both the settings and the device copy from the device. Expected equal to
          // Processed means every step of the run finished.
          var result = await load.Run(d.Device, settings, deviceCopy, SelbeVioSettingsProgressType.None);

          Assert.True(result.Successful, result.ErrorMsg);
          Assert.Equal(result.Expected, result.Processed);
          Assert.True(result.Processed.HasFlag(SelbeVioSettingsStep.VirtualButtonData));
          // After a finished run the action is back in its Start state, so the same instance can
          // be run again.
          Assert.Equal(SelbeVioSettingsLoad.State.Start, load.CurrentState);
        }

        Assert.Equal(9, settings.UsbBootDelay);
        Assert.Equal(180, settings.MaximumShadow);
        Assert.Equal(35, settings.MinimumShadow);
        Assert.True(settings.StylusEnable);
        Assert.True(settings.EraserEnable);
        Assert.Equal(314, settings.StylusMaximumArea);
        // 20.0 matches the diameter of a circle of area 314: 2·√(314/π) ≈ 19.995, which rounds to
        // 20.0 at one decimal.
        Assert.Equal(20.0, settings.StylusMaximumDiameter, 1);
        Assert.False(settings.UsbPipesDirty);
        Assert.Equal(180, deviceCopy.MaximumShadow);
        Assert.Equal(314, deviceCopy.StylusMaximumArea);
        // Eight virtual button records come back even though none were written.
        Assert.Equal(8, deviceCopy.VirtualButtonDataList.Count);
      }
    }

    [Fact]
    public async Task Apply_WritesChangedSettingsToDevice()
    {
      using (var d = new TestDevice())
      {
        // No Liquid page exists here to clamp WaterShadowMaximumArea to 95, so 2000 reaches the
        // device unchanged, as the read below shows. MousePipeEnable makes a pipe change that
        // Apply must write.
        var settings = new SelbeVioSettings { MinimumShadow = 42, HoverThreshold = 77, WaterShadowMaximumArea = 2000, MousePipeEnable = true };
        // With TransformMode on, AltTransform's GainX of 1.5 is what the device reports as
        // TouchPositionGainX.
        settings.TransformMode = true;
        settings.AltTransform.GainX = 1.5f;
        // Button index 2 is the one read back with ReadVirtualButtonDataAsync(2, …).
        settings.VirtualButtonList.Buttons[2].ButtonEnabled = true;
        settings.VirtualButtonList.Buttons[2].Type = VirtualButtonType.Keyboard;
        var deviceCopy = new DeviceSettings();

        using (var apply = new SelbeVioSettingsApply())
        {
          var result = await apply.Run(d.Device, settings, deviceCopy, SelbeVioSettingsProgressType.None);
          Assert.True(result.Successful, result.ErrorMsg);
          Assert.Equal(result.Expected, result.Processed);
        }

        Assert.Equal(42, (await d.Device.ReadCalibrationDataAsync(2000, CancellationToken.None)).Data.MinimumShadow);
        Assert.Equal(77, (await d.Device.ReadTouchModesDataAsync(2000, CancellationToken.None)).Data.HoverThreshold);
        Assert.Equal(2000, (await d.Device.ReadWaterReportDataAsync(2000, CancellationToken.None)).Data.WaterShadowMaximumArea);
        Assert.Equal(1.5, (await d.Device.ReadTouchTransformDataAsync(2000, CancellationToken.None)).Data.TouchPositionGainX, 3);
        Assert.Equal(VirtualButtonType.Keyboard, (await d.Device.ReadVirtualButtonDataAsync(2, 2000, CancellationToken.None)).Data.Type);
        // The pipe change was written, and the device copy follows what was written.
        Assert.False(settings.UsbPipesDirty);
        Assert.Equal(42, deviceCopy.MinimumShadow);
        // Settings are applied with a closing calibration reset (report 0x17).
        Assert.Contains(d.Hid.FeatureReportsWritten, r => r[0] == 0x17);
      }
    }

    [Fact]
    public async Task Reset_WritesDefaultsAndReloadsThem()
    {
      using (var d = new TestDevice())
      {
        var defaults = Defaults();
        // Each of these starts away from its default, so every assertion below shows a value that
        // came from Defaults through the device.
        var settings = new SelbeVioSettings { MinimumShadow = 90, StylusMaximumArea = 1, HoverThreshold = 1, WindowsTouchPipeEnable = true };
        // Same pipes as the defaults, so no reboot and rescan is needed.
        var deviceCopy = new DeviceSettings { WindowsTouchPipeEnable = true };

        using (var reset = new SelbeVioSettingsReset(null, null, null))
        {
          // Reset writes Defaults to the device and loads them back into settings.
          var result = await reset.Run(d.Device, settings, deviceCopy, defaults, SelbeVioSettingsProgressType.None);
          Assert.True(result.Successful, result.ErrorMsg);
          Assert.Equal(result.Expected, result.Processed);
        }

        Assert.Equal(40, settings.MinimumShadow);
        Assert.Equal(200, settings.MaximumShadow);
        Assert.Equal(900, settings.TouchRejectMaximumArea);
        Assert.Equal(50, settings.StylusMaximumArea);
        Assert.Equal(700, settings.EraserShadowMaximumArea);
        Assert.Equal(WaterRejectMode.ShadowOrWater, settings.WaterRejectMode);
        Assert.Equal(50, settings.HoverThreshold);
        Assert.True(settings.ScreenMaskEnable);
        // The written Bottom position of 90 comes back as an inset of 10.
        Assert.Equal(10, settings.ScreenMask.Bottom, 2);
        Assert.Contains(d.Hid.FeatureReportsWritten, r => r[0] == 0x17);
      }
    }

    [Fact]
    public async Task FailingStep_EndsRunInErrorAndLeavesActionReady()
    {
      using (var d = new TestDevice())
      using (var load = new SelbeVioSettingsLoad())
      {
        var settings = new SelbeVioSettings();
        bool running = false;
        // The subscription keeps the last running flag, which must be false once the failed run
        // ends.
        load.RunningObservable.Subscribe(r => running = r);
        // The power mode read (report 0x05) is refused with a CRC failure.
        d.Refuse[0x05] = AcknowledgeState.CRCFail;

        // Load accepts a null device copy.
        var result = await load.Run(d.Device, settings, null, SelbeVioSettingsProgressType.None);

        Assert.True(result.Failed);
        Assert.Equal(AcknowledgeState.CRCFail, result.State);
        Assert.Equal("Config_LoadPowerModeDataFailed".GetTextOrKey(), result.ErrorMsg);
        // The steps before it finished, the ones after it never ran.
        Assert.True(result.Processed.HasFlag(SelbeVioSettingsStep.CalibrationDataEx));
        Assert.False(result.Processed.HasFlag(SelbeVioSettingsStep.PowerModeData));
        Assert.False(result.Processed.HasFlag(SelbeVioSettingsStep.VirtualButtonData));
        // Expected still names every step, so a caller can see how far the run got.
        Assert.True(result.Expected.HasFlag(SelbeVioSettingsStep.VirtualButtonData));
        Assert.Equal(SelbeVioSettingsLoad.State.Start, load.CurrentState);
        Assert.False(running);

        // The next run starts afresh and completes.
        d.Refuse.Clear();
        // With the refusals cleared, the same action instance completes, so a failure leaves no
        // state behind.
        Assert.True((await load.Run(d.Device, settings, null, SelbeVioSettingsProgressType.None)).Successful);

        // A removed device fails on the first step.
        StandInHidDevices.Remove(d.Hid);
        // With the HID device gone, the message names the auxiliary port step, which shows that
        // step is the first one Load runs.
        result = await load.Run(d.Device, settings, null, SelbeVioSettingsProgressType.None);
        Assert.True(result.Failed);
        Assert.Equal("Config_LoadAuxiliaryPortDataFailed".GetTextOrKey(), result.ErrorMsg);
      }
    }

    [Fact]
    public async Task SettingsTest_PassesOnDefaultsAndNamesTheGroupThatDiffers()
    {
      using (var d = new TestDevice())
      {
        var defaults = Defaults();
        // Reset first puts Defaults on the device, giving Test a known baseline. The device copy's
        // touch pipe already matches, so no pipe change is needed.
        using (var reset = new SelbeVioSettingsReset(null, null, null))
          Assert.True((await reset.Run(d.Device, new SelbeVioSettings(), new DeviceSettings { WindowsTouchPipeEnable = true }, defaults, SelbeVioSettingsProgressType.None)).Successful);

        using (var test = new SelbeVioSettingsTest(null, null, null))
        {
          // Test reads the device back and compares it with Defaults group by group.
          Assert.True((await test.Run(d.Device, new SelbeVioSettings(), null, defaults, SelbeVioSettingsProgressType.None)).Successful);

          // Only MaximumShadow differs from the defaults (201 against 200), so the calibration
          // comparison is the one that fails.
          await d.Device.WriteCalibrationDataAsync(new CalibrationData { UsbBootDelay = 3, NewTouchDelay = 4, MaximumShadow = 201, MinimumShadow = 40, FilterSize = 5 }, 2000, CancellationToken.None);
          var result = await test.Run(d.Device, new SelbeVioSettings(), null, defaults, SelbeVioSettingsProgressType.None);

          // A mismatch gives a plain Fail, unlike the CRCFail of a refused report.
          Assert.Equal(AcknowledgeState.Fail, result.State);
          Assert.Equal(LocalizationProviderHelper.GetText("Config_CompareCalibrationDataFailed"), result.ErrorMsg);
        }
      }
    }

    [Fact]
    public async Task DeviceSettings_WrittenAsXmlAndReadBack()
    {
      // A GUID folder ("N" format, with no hyphens) keeps runs apart. WriteToFileAsync must create
      // that folder itself, since nothing else here does.
      var path = Path.Combine(Path.GetTempPath(), "SelbeVioCore" + Guid.NewGuid().ToString("N"), "device.xml");
      try
      {
        var saved = Defaults();
        saved.Transform = new TransformMatrix { M11 = 0.5, M23 = 12 };
        saved.AltTransform = new AltTransform { GainY = 2, OffsetX = -3 };
        saved.TapTestConfig = new List<TapTestDot> { new TapTestDot { X = 0.1, Y = 0.2 } };
        saved.Profiles = new List<DeviceProfile> { new DeviceProfile { Name = "Bright", Settings = new DeviceSettings { IdleModeLedBrightness = 90 } } };
        saved.VirtualButtonDataList = new List<VirtualButtonData> { new VirtualButtonData { Id = 1, Type = VirtualButtonType.TTL, Control = "0AFF" } };

        var write = await XmlHelper.WriteToFileAsync(path, saved);
        var read = await XmlHelper.ReadFromFileAsync<DeviceSettings>(path);

        Assert.True(write.Successful, write.ErrorMsg);
        Assert.True(read.Successful, read.ErrorMsg);
        // DataEquals compares the whole object. The two asserts after it check single fields
        // inside nested objects.
        Assert.True(SelbeVio.Data.SettingsDataComparer.DataEquals(saved, read.Data));
        Assert.Equal(12, read.Data.Transform.M23);
        Assert.Equal("0AFF", read.Data.VirtualButtonDataList.Single().Control);

        // Read back into the dashboard's settings, the file's values are what the pages show.
        Assert.Equal(0.5, read.Data.Transform.ConvertToReactiveMatrix().M11);
        // As in Reset, a Bottom position of 90 becomes an inset of 10.
        Assert.Equal(10, read.Data.ScreenMask.ConvertToReactiveScreenMask().Bottom, 3);

        // A missing file is reported through the result's state rather than thrown.
        Assert.Equal(XmlHelperState.FileNotFound, (await XmlHelper.ReadFromFileAsync<DeviceSettings>(path + ".missing")).State);
        // "x" cannot be read as the numeric UsbBootDelay. Without the extra flag this gives the
        // Exception state, and with true the same read throws.
        File.WriteAllText(path, "<DeviceSettings><UsbBootDelay>x</UsbBootDelay></DeviceSettings>");
        Assert.Equal(XmlHelperState.Exception, (await XmlHelper.ReadFromFileAsync<DeviceSettings>(path)).State);
        await Assert.ThrowsAnyAsync<Exception>(() => XmlHelper.ReadFromFileAsync<DeviceSettings>(path, true));
      }
      finally
      {
        // The recursive delete removes the written file together with its folder.
        Directory.Delete(Path.GetDirectoryName(path), true);
      }
    }

    [Fact]
    public void ReactiveVersion_FromDoubleKeepsItsValueAndIsUnequalToAnotherType()
    {
      // 3.5 is version 3.50 and 3.1 is 3.10, as the device library's SelbeVioVersion(double) reads them.
      using (var v = new ReactiveVersion(3.5))
      using (var other = new ReactiveVersion(3.1))
      using (var same = new ReactiveVersion(350))
      {
        // 3.5 becomes 350: the whole part times 100 plus two decimal digits. 3.1 therefore becomes
        // 310, not 301.
        Assert.Equal(350, v.Number);
        Assert.Equal(3.5, v.AsDouble());
        Assert.Equal(310, other.Number);
        // The string "3.50" is not equal, while a version built from the integer 350 is, so the
        // double and integer forms of one version match.
        Assert.False(v.Equals((object)"3.50"));
        Assert.True(v.Equals((object)same));
      }
    }
  }
}
