using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelbeVio.Dashboard.Configuration;
using SelbeVio.Dashboard.Configuration.ViewModels;
using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Core.Models;
using SelbeVio.Dashboard.Core.Settings;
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
    [Fact]
    public async Task HoverAndCharmsPages_ShowValuesLoadedFromDeviceAndWriteTheirEditsOnApply()
    {
      using (var d = new TestDevice())
      {
        await d.Device.WriteCalibrationDataAsync(new CalibrationData { MinimumShadow = 30, MaximumShadow = 200 }, 2000, CancellationToken.None);
        await d.Device.WriteTouchModesDataAsync(new TouchModesData { HoverThreshold = 60 }, 2000, CancellationToken.None);
        // The device keeps the mask's right and bottom edges as positions; the Charms page shows
        // them as margins.
        await d.Device.WriteScreenMaskDataAsync(new ScreenMaskData { Enable = true, Mask = new ScreenMask { Left = 10, Top = 20, Right = 70, Bottom = 60 } }, 2000, CancellationToken.None);

        var supports = new DeviceSupports();
        var settings = new SelbeVioSettings();
        using (var page = new HoverViewModel(supports, Observable.Return(ConfigurationViewMode.Advanced), settings))
        using (var charms = new CharmsViewModel(supports, Observable.Return(ConfigurationViewMode.Advanced), settings))
        {
          supports.Update(d.Device);
          Assert.True(page.ShowItem);
          Assert.True(charms.ShowItem);

          using (var load = new SelbeVioSettingsLoad())
            Assert.True((await load.Run(d.Device, settings, new DeviceSettings(), SelbeVioSettingsProgressType.None)).Successful);

          Assert.Equal(60, page.SelbeVioSettings.HoverThreshold);
          Assert.Equal(30, page.HoverMinimum);
          // The Charms page was built before the load and still shows the loaded mask.
          Assert.Equal((10, 20, 30, 40), (charms.Input.Left, charms.Input.Top, charms.Input.Right, charms.Input.Bottom));
          Assert.Equal((20, 40, 120, 80), (charms.Screen.Left, charms.Screen.Top, charms.Screen.Width, charms.Screen.Height));

          page.SelbeVioSettings.HoverThreshold = 45;
          charms.Input.Right = 25;
          using (var apply = new SelbeVioSettingsApply())
            Assert.True((await apply.Run(d.Device, settings, new DeviceSettings(), SelbeVioSettingsProgressType.None)).Successful);

          Assert.Equal(45, (await d.Device.ReadTouchModesDataAsync(2000, CancellationToken.None)).Data.HoverThreshold);
          Assert.Equal(75, (await d.Device.ReadScreenMaskDataAsync(2000, CancellationToken.None)).Data.Mask.Right, 3);

          // A minimum shadow raised above the threshold takes the threshold with it.
          settings.MinimumShadow = 50;
          Assert.Equal(50, page.SelbeVioSettings.HoverThreshold);
        }
      }
    }

    [Fact]
    public void Pages_AreListedOnlyForDevicesThatSupportThem()
    {
      using (var known = new TestDevice())
      using (var unknown = new TestDevice(version: 0))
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

    [Fact]
    public void CharmsPage_MovingThePreviewMovesTheMaskAndLaterLoadsKeepTheirValues()
    {
      var settings = new SelbeVioSettings();
      using (var charms = new CharmsViewModel(new DeviceSupports(), Observable.Return(ConfigurationViewMode.Advanced), settings))
      {
        settings.ScreenMask = new ReactiveScreenMask(10, 20, 30, 40);

        // On the 200 x 200 border a pixel is half a percent.
        charms.Screen.Left = 30;
        Assert.Equal(15, charms.Input.Left);
        charms.Screen.Top = 50;
        Assert.Equal(25, charms.Input.Top);
        // A width past the border is cut at it, and the right inset follows.
        charms.Screen.Width = 500;
        Assert.Equal(170, charms.Screen.Width);
        Assert.Equal(0, charms.Input.Right);

        // A mask loaded later is shown as loaded, and a typed inset changes only that inset.
        settings.ScreenMask = new ReactiveScreenMask(0, 0, 0, 0);
        settings.ScreenMask = new ReactiveScreenMask(40, 45, 1, 2);
        Assert.Equal((40, 45, 1, 2), (charms.Input.Left, charms.Input.Top, charms.Input.Right, charms.Input.Bottom));
        charms.Input.Left = 10;
        Assert.Equal((10, 45, 1, 2), (charms.Input.Left, charms.Input.Top, charms.Input.Right, charms.Input.Bottom));
      }
    }
  }
}
