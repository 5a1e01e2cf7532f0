using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reactive.Linq;
using System.Reflection;
using System.Threading.Tasks;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.ViewModels;
using SelbeVio.Models;
using SelbeVio.Services;
using Xunit;

namespace SelbeVio.Tests
{
  /// <summary>
  /// The program (002): its own view models, over what runs without WPF. The home list, the file
  /// settings page and the command line go through the UI thread helper and WPF controls; they
  /// are followed through the code instead.
  /// </summary>
  public class ProgramTests
  {
    [Fact]
    public async Task XmlConverter_TurnsCsvRowsIntoMediaConfiguration()
    {
      // Columns: type, bar, camera (counted over all bars), LED, visible, value, min, max. Two
      // bars of two cameras with two LEDs each; the last row holds the highest indices.
      var folder = Directory.CreateTempSubdirectory("xmlconverter").FullName;
      var csv = Path.Combine(folder, "leds.csv");
      var rows = new List<string>();
      for (int bar = 0; bar < 2; bar++)
        for (int cam = 0; cam < 2; cam++)
          for (int led = 0; led < 2; led++)
            rows.Add($"Touch24,{bar},{bar * 2 + cam},{led},{(led == 0 ? "True" : "false")},{100 + led},{10 + led},{200 + led}");
      File.WriteAllLines(csv, rows);

      using (var converter = new XMLConverterViewModel())
      {
        // What LoadCSVFile reads from the chosen file (its dialog and UI-thread hop need WPF).
        typeof(XMLConverterViewModel).GetProperty(nameof(XMLConverterViewModel.ParsedCSVData))
          .SetValue(converter, File.ReadAllLines(csv).Select(l => l.Trim().Split(',')).ToList());
        var convert = typeof(XMLConverterViewModel).GetMethod("ConvertCSVtoMediaConfiguration", BindingFlags.NonPublic | BindingFlags.Instance);
        var configuration = (DeviceMediaConfiguration)convert.Invoke(converter, null);

        // ConvertToXML writes it with the XmlHelper; read the file back.
        var xml = Path.Combine(folder, "leds.xml");
        Assert.Equal(XmlHelperState.OK, (await XmlHelper.WriteToFileAsync(xml, configuration)).State);
        var read = (await XmlHelper.ReadFromFileAsync<DeviceMediaConfiguration>(xml)).Data;

        Assert.Equal("Touch24", read.Type);
        Assert.Equal(2, read.CamerasPerSensorBar);
        Assert.Equal(new[] { 0, 1 }, read.SensorBars.Select(b => b.Id));
        var camera = read.SensorBars[1].Cameras[1];
        Assert.Equal(3, camera.Id);
        Assert.Equal(new[] { (0, true, 100, 10, 200), (1, false, 101, 11, 201) },
          camera.Leds.Select(l => (l.Id, l.Visibility, l.Value, l.Min, l.Max)));

        // A header row is no number: the conversion fails rather than writing a file.
        typeof(XMLConverterViewModel).GetProperty(nameof(XMLConverterViewModel.ParsedCSVData))
          .SetValue(converter, new List<string[]> { "type,bar,camera,led,visible,value,min,max".Split(',') });
        var failure = Assert.Throws<TargetInvocationException>(() => convert.Invoke(converter, null));
        Assert.IsType<FormatException>(failure.InnerException);
      }
    }

    [Fact]
    public void SerialPortDialog_OffersEveryBaudRate()
    {
      // The dialog lists the baud rates as numbers (SetCommand and its close request need the
      // UI thread; followed through the code).
      using (var dialog = new SerialPortConfigurationViewModel(9600u, Parity.Even, DataBits.Seven, StopBits.Two))
      {
        Assert.Equal(Enum.GetValues<BaudRates>().Select(b => (uint)b), dialog.SupportedBaudRates);
        Assert.Contains(115200u, dialog.SupportedBaudRates);
        Assert.Equal(9600u, dialog.BaudRate);
      }
    }

    [Fact]
    public void DeviceList_GroupsDevicesByConnectionAndMode()
    {
      DeviceViewModel Listed(DeviceMode mode, ConnectionType connection, string name) =>
        new DeviceViewModel(new SelbeVioDeviceInfo("hid#vid_2453&pid_0100#1", name, mode, new SelbeVioVersion(1, 0), "SN1", "Vendor") { ConnectionType = connection });

      Assert.Equal(DeviceGroup.LocalHid, Listed(DeviceMode.Normal, ConnectionType.HID, "Touch320").DeviceGroup);
      Assert.Equal(DeviceGroup.LocalDfu, Listed(DeviceMode.Firmware, ConnectionType.HID, "Touch320").DeviceGroup);
      Assert.Equal(DeviceGroup.Remote, Listed(DeviceMode.NotFound, ConnectionType.HID, "Touch320").DeviceGroup);
      Assert.Equal(DeviceGroup.LocalUart, Listed(DeviceMode.Firmware, ConnectionType.UART, "Touch320").DeviceGroup);

      // Models numbered below 320 are the old ones; a name without a number is not.
      Assert.True(Listed(DeviceMode.Normal, ConnectionType.HID, "Touch310").IsOldModel);
      Assert.False(Listed(DeviceMode.Normal, ConnectionType.HID, "Touch320").IsOldModel);
      Assert.False(Listed(DeviceMode.Normal, ConnectionType.HID, "Touch").IsOldModel);
    }
  }
}
