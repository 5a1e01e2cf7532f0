using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using HidLibrary;
using ReactiveUI;
using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Core.Models;
using SelbeVio.Dashboard.Diagnostics.ViewModels;
using SelbeVio.Dashboard.Resources;
using SelbeVio.Dashboard.Visualization.Helpers;
using SelbeVio.Dashboard.Visualization.Helpers.LogFileParser;
using SelbeVio.Dashboard.Visualization.Models;
using SelbeVio.Dashboard.Visualization.Services;
using SelbeVio.Dashboard.Visualization.ViewModels;
using SelbeVio.Models;
using SelbeVio.Services;
using Splat;
using Xunit;

namespace SelbeVio.Tests
{
  /// <summary>
  /// The Visualization tab's log parsers: each reads a small log the test writes, fills its
  /// model, and skips a line whose column count differs from the header's.
  /// </summary>
  public class VisualizationLogParserTests : IDisposable
  {
    private readonly string folder = Path.Combine(Path.GetTempPath(), "selbevio-vis-" + Guid.NewGuid().ToString("N"));

    public VisualizationLogParserTests()
    {
      Directory.CreateDirectory(folder);
    }

    public void Dispose()
    {
      Directory.Delete(folder, true);
    }

    /// <summary>
    /// The device model's finalizer compiles code that names a WPF type (its sensor dictionary of
    /// points), which the Linux test host cannot load; the models the tests reach are therefore
    /// never finalized.
    /// </summary>
    internal static VisualizationDeviceModel Unfinalized(VisualizationDeviceModel model)
    {
      GC.SuppressFinalize(model);
      return model;
    }

    private string WriteLog(string name, params string[] lines)
    {
      var path = Path.Combine(folder, name);
      File.WriteAllLines(path, lines);
      return path;
    }

    [Fact]
    public void TouchLog_FillsTouchesDownMoveUp_AndSkipsShortLine()
    {
      // Two slots: tick, (x, y, width) twice, debug1, debug2, sync id.
      var path = WriteLog("log_position.csv",
        "tick,x0,y0,w0,x1,y1,w1,d1,d2,sync",
        "100,2048,1024,16400,4095,4095,4095,7,8,11",
        "150,1,2",
        "200,2050,1030,16400,4095,4095,4095,7,8,12",
        "300,4095,4095,4095,4095,4095,4095,7,8,13",
        "400,4095,4095,4095,4095,4095,4095,7,8,14");
      var logData = new SortedList<ulong, VisualizationData>();

      using (var parser = new touchLogParser(path, ref logData))
      {
        parser.parseLogAndSaveDataToLogData();
      }

      // The short line and the last line (no touch in any slot, none lifted) leave no frame.
      Assert.Equal(new ulong[] { 100, 200, 300 }, logData.Keys.ToArray());
      var down = logData[100].Touches[0];
      Assert.Equal(TouchState.Down, down.State);
      Assert.Equal(2048 / 4095.0, down.X, 6);
      // 0x4010: width 16 in the low bits, the finger and fine-mode bits above.
      Assert.Equal(16, down.Width);
      Assert.Equal(TouchType.Finger, down.Type);
      Assert.Equal(StylusMode.Fine, down.Mode);
      Assert.False(down.Hover);
      Assert.Equal(11, down.SyncId);
      Assert.Single(logData[100].Touches);
      Assert.Equal(TouchState.Move, logData[200].Touches[0].State);
      Assert.Equal(TouchState.Up, logData[300].Touches[0].State);
      Assert.Equal(0, logData[300].Touches[0].RawX);
    }

    [Fact]
    public void EmptyLogs_OpenAndReportTheEndOfTheLog()
    {
      var logData = new SortedList<ulong, VisualizationData>();
      using (var range = new BITOpticalRangeLogParser(WriteLog("BITOpticalRange.csv"), ref logData))
      using (var touches = new touchLogParser(WriteLog("log_position.csv"), ref logData))
      {
        Assert.True(range.LogReader.EndOfStream);
        Assert.False(range.GetNextLogLine(out _));
        Assert.True(touches.LogReader.EndOfStream);
      }
    }

    [Fact]
    public void LedLog_GroupsSensorsOfOneTickIntoAFrame_AndSkipsShortLine()
    {
      var deviceModel = Unfinalized(new VisualizationDeviceModel { TotalNumLeds = 3, FullLEDData = true });
      var path = WriteLog("log_LEDPercentDelta.csv",
        "tick,sync,sensor,leds,vert,l0,l1,l2,extra",
        "10,5,0,3,1,1,2,3",
        "10,5,1,3,1,4,5,6",
        "10,5",
        "20,6,0,3,1,7,8,9");
      var logData = new SortedList<ulong, VisualizationData>();

      using (var parser = new ledLogParser(path, deviceModel, ref logData))
      {
        parser.parseLogAndSaveDataToLogData();
      }

      // The header is longer than TotalNumLeds + 5, so lines of 8 columns are the valid ones.
      Assert.Equal(new ulong[] { 10, 20 }, logData.Keys.ToArray());
      Assert.Equal(new[] { 0, 1 }, logData[10].LedDelta.Keys.ToArray());
      Assert.Equal(new List<int> { 4, 5, 6 }, logData[10].LedDelta[1].LedDelta);
      Assert.Equal(5, logData[10].LedDelta[1].SyncId);
      Assert.True(logData[10].LedDelta[1].FullDataTransfer);
      Assert.Equal(new List<int> { 7, 8, 9 }, logData[20].LedDelta[0].LedDelta);
    }

    /// <summary>
    /// One sensor's 31 angle columns after the tick: ten blob pairs, two unused, screen width and
    /// height, blob value count, calculation time, screen x and y, sensor id and the sync id.
    /// </summary>
    private static string AngleLine(long tick, int sync, params int[] pairs)
    {
      var columns = new string[32];
      columns[0] = tick.ToString();
      for (int i = 1; i < 32; i++) columns[i] = "0";
      for (int i = 0; i < pairs.Length; i++) columns[1 + i] = pairs[i].ToString();
      columns[23] = "1920";
      columns[24] = "1080";
      columns[25] = pairs.Length.ToString();
      columns[26] = "9";
      columns[27] = "300";
      columns[28] = "400";
      columns[29] = "2";
      columns[30] = sync.ToString();
      return string.Join(",", columns);
    }

    [Fact]
    public void AngleLog_PairsLinesBySyncId_AndFlagsOutOfRangeAngles()
    {
      var header = string.Join(",", Enumerable.Range(0, 32).Select(i => "c" + i));
      var path = WriteLog("log_angle.csv",
        header,
        "1,2,3",
        AngleLine(500, 77, 0x100, 0x5000, 0x200, 0x300),
        AngleLine(501, 77, 40, 50, 60, 70));
      var logData = new SortedList<ulong, VisualizationData>();

      using (var parser = new angleLogParser(path, ref logData))
      {
        parser.parseLogAndSaveDataToLogData();
      }

      var angles = Assert.Single(logData).Value.Angles;
      Assert.Equal(77, angles.SyncId);
      Assert.Equal(500, angles.Tick);
      var sensor = Assert.Single(angles.Sensors);
      Assert.Equal(2, sensor.SensorId);
      Assert.Equal(300, sensor.ScreenXPos);
      Assert.Equal(2, sensor.Blobs.Count);
      // Entry and exit come from the first line, width and transparency from the second.
      Assert.Equal(0x100, sensor.Blobs[0].EntryAngle);
      Assert.True(sensor.Blobs[0].EntryValid);
      Assert.Equal(0x1000, sensor.Blobs[0].ExitAngle);
      Assert.False(sensor.Blobs[0].ExitValid);
      Assert.Equal(40, sensor.Blobs[0].BlobWidth);
      Assert.Equal(70, sensor.Blobs[1].Transparency);
    }

    [Fact]
    public void BitSensorLogs_ReadSixSensorValues_AndSkipShortLine()
    {
      var logData = new SortedList<ulong, VisualizationData>();
      var header = "tick,sync,s0,s1,s2,s3,s4,s5";

      using (var score = new BITSensorScoreLogParser(WriteLog("BITSensorScoreData.csv", header, "1,2", "10,3,1,2,3,4,5,6"), ref logData))
      {
        Assert.True(score.GetNextLogLine(out var line));
        var data = score.parseLine(line);
        Assert.Equal(10, data.Tick);
        Assert.Equal(3, data.SyncId);
        Assert.Equal(new List<int> { 1, 2, 3, 4, 5, 6 }, data.SensorScoreList);
      }

      using (var linearity = new BITSensorLinearityLogParser(WriteLog("BITSensorLinearityData.csv", header, "11,4,True,False,True,True,False,True"), ref logData))
      {
        Assert.True(linearity.GetNextLogLine(out var line));
        Assert.Equal(new List<bool> { true, false, true, true, false, true }, linearity.parseLine(line).SensorLinearityList);
      }

      using (var stuckOn = new BITLEDStuckOnLogParser(WriteLog("BITLEDStuckOnData.csv", header + ",total", "12,5,1,0,0,2,0,0,99"), ref logData))
      {
        Assert.True(stuckOn.GetNextLogLine(out var line));
        var data = stuckOn.parseLine(line);
        Assert.Equal(new List<int> { 1, 0, 0, 2, 0, 0 }, data.SensorLEDStuckOnReadingsList);
        // The total is taken as logged, not summed from the readings.
        Assert.Equal(99, data.SensorLEDStuckOnTotal);
      }

      Assert.Empty(logData);
    }

    [Fact]
    public void BitGridLogs_ReadPerSensorPerLedValues_AndRejectWrongLedCount()
    {
      var logData = new SortedList<ulong, VisualizationData>();

      using (var range = new BITOpticalRangeLogParser(WriteLog("BITOpticalRange.csv", "tick,sync,a,b,c,d", "20,7, LED_UOR, LED_OOR, LED_SKIP, MISSING"), ref logData))
      {
        Assert.True(range.GetNextLogLine(out var line));
        var data = range.parseLine(line, 2, 2);
        Assert.Equal(new[] { BITOpticalRangeType.LED_OUT_OF_RANGE_UNDER, BITOpticalRangeType.LED_OUT_OF_RANGE }, data.BITOpticalRangeList[0]);
        Assert.Equal(new[] { BITOpticalRangeType.LED_SKIPPED, BITOpticalRangeType.LED_MISSING }, data.BITOpticalRangeList[1]);
        // A line that does not hold sensors x LEDs values keeps tick and sync id only.
        var mismatch = range.parseLine(line, 2, 3);
        Assert.Equal(7, mismatch.SyncId);
        Assert.Empty(mismatch.BITOpticalRangeList);
      }

      using (var noise = new BITSensorNoiseLogParser(WriteLog("BITSensorNoiseData.csv", "tick,sync,n,e,g,n,e,g", "21,8,32784,True,True,5,False,True"), ref logData))
      {
        Assert.True(noise.GetNextLogLine(out var line));
        var data = noise.parseLine(line, 1, 2);
        var flagged = data.SensorNoiseList[0][0];
        Assert.Equal(16, flagged.NoiseValue);
        Assert.True(flagged.AbsoluteNoiseValueFlag);
        Assert.True(flagged.GotData);
        Assert.False(data.SensorNoiseList[0][1].DataExpected);
      }

      using (var ledScore = new BITLEDScoreLogParser(WriteLog("BITLEDScoreData.csv", "tick,sync,s,e,r,s,e,r", "22,9,133,True,False,7,True,True"), ref logData))
      {
        Assert.True(ledScore.GetNextLogLine(out var line));
        var data = ledScore.parseLine(line, 2);
        // 0x85: score 5, dead bit set.
        Assert.Equal(5, data.LEDScoreList[0].LEDScore);
        Assert.True(data.LEDScoreList[0].IsLEDDead);
        Assert.False(data.LEDScoreList[0].DataReceived);
        Assert.Equal(7, data.LEDScoreList[1].LEDScore);
        Assert.Null(ledScore.parseLine(line, 3));
      }
    }

    [Fact]
    public void BitExceptionAndCrcLogs_ReadFaultsAndChecksums_EndOfLogReturnsFalse()
    {
      var logData = new SortedList<ulong, VisualizationData>();

      using (var exceptions = new BITExceptionLogParser(WriteLog("BITExceptionData.csv", "tick,a,b,c", "30, HardFault, Unknown, UsageFault"), ref logData))
      {
        Assert.True(exceptions.GetNextLogLine(out var line));
        var data = exceptions.parseLine(line);
        Assert.Equal(30, data.Tick);
        Assert.Equal(new[] { BITExceptionTypes.HardFault, BITExceptionTypes.UsageFault }, data.ExceptionList);
        Assert.False(exceptions.GetNextLogLine(out _));
      }

      using (var crc = new BITCRCLogParser(WriteLog("BITCRCData.csv", "tick,saved,calculated", "31,4,5", "32,305419896,305419896"), ref logData))
      {
        Assert.True(crc.GetNextLogLine(out var line));
        Assert.Equal(5u, crc.parseLine(line).CRCCalculated);
        Assert.True(crc.GetNextLogLine(out line));
        Assert.Equal(305419896u, crc.parseLine(line).CRCSaved);
        Assert.False(crc.GetNextLogLine(out _));
      }
    }
  }

  /// <summary>
  /// The Visualization tab's jobs over a SelbeVioDevice on the stand-in HID device, as the program
  /// joins them: the device monitor, the buffer service (registered in the locator, where the view
  /// models take it from), the BIT panel and model, data injection and blob diagnostics. The
  /// visualization view model, its graphics and the LED and sensor visuals use WPF types, and so
  /// do the device model's sensor positions, so those paths are followed through the code.
  /// </summary>
  public class VisualizationModelTests
  {
    [Fact]
    public void CollisionHandler_LabelWiderThanScreen_IsPlacedBesideOrigin()
    {
      var (width, height) = (VisualizationViewModel.ScreenWidth, VisualizationViewModel.ScreenHeight);
      VisualizationViewModel.ScreenWidth = 800;
      VisualizationViewModel.ScreenHeight = 600;
      try
      {
        // No ring around (400, 300) can hold a 1000-wide label on an 800-wide screen.
        var place = CollisionHandler.FindAvailablePosition(new BindablePoint(400, 300), 10, CollisionHandler.InitialAngleIndex, 1000, 20, 0);
        Assert.InRange(place.X, -1000, 800);
        Assert.InRange(place.Y, 0, 600);
        Assert.Equal(new System.Drawing.Rectangle((int)place.X, (int)place.Y, 1000, 20), CollisionHandler.BoundingRectangleDictionary[0]);
      }
      finally
      {
        CollisionHandler.BoundingRectangleDictionary[0] = System.Drawing.Rectangle.Empty;
        (VisualizationViewModel.ScreenWidth, VisualizationViewModel.ScreenHeight) = (width, height);
      }
    }

    [Fact]
    public void DebugLedCollection_TwoRows_ZonesFollowTheSides()
    {
      // 2 rows of 10 vertical LEDs a side: TotalVertLeds is rows x vertical LEDs, as the buffer
      // service copies it from DeviceConfiguration.TotalLedsVertical; 126 LEDs in all.
      var deviceModel = VisualizationLogParserTests.Unfinalized(new VisualizationDeviceModel { TotalNumLeds = 126, TotalVertLeds = 20, Rows = 2 });
      using (var collection = new DebugLedCollectionModel(0, deviceModel))
      {
        Assert.Equal(new[] { (0, 20), (20, 86), (106, 20) }, collection.LedBarList.Select(b => (b.Start, b.Count)));
      }
    }

    [Fact]
    public void DeviceModel_SensorsLedDebugFlagsInt_SmallerValueClearsHigherFlags()
    {
      var model = VisualizationLogParserTests.Unfinalized(new VisualizationDeviceModel());
      model.SensorsLedDebugFlagsInt = 5;
      model.SensorsLedDebugFlagsInt = 1;
      Assert.Equal(1, model.SensorsLedDebugFlagsInt);
      Assert.Equal(0, model.SensorsLedDebugFlags[2]);
    }
  }

  public class VisualizationDeviceTests : IDisposable
  {
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

    private readonly StandInHidDevice hid = new StandInHidDevice();
    private readonly SelbeVioDevice device;
    private readonly Selection selection = new Selection();
    private readonly SelbeVioDeviceInfo info;
    private readonly ReactiveDeviceMonitor monitor;
    private readonly VisualizationBufferService buffer;

    /// <summary>
    /// Stands in for the Home tab: it publishes the device the service handed out.
    /// </summary>
    private sealed class Selection : ReactiveObject, ISelbeVioSelection
    {
      private readonly Subject<SelbeVioDeviceInfo> infos = new Subject<SelbeVioDeviceInfo>();
      private readonly Subject<ISelbeVioDevice> devices = new Subject<ISelbeVioDevice>();

      public bool LockSelection { get; set; }
      public IObservable<SelbeVioDeviceInfo> CurrentInfoObservable => infos;
      public IObservable<ISelbeVioDevice> CurrentDeviceObservable => devices;
      public SelbeVioDeviceInfo CurrentInfo { get; private set; }
      public ISelbeVioDevice CurrentDevice { get; private set; }
      public bool SelectDevice(Func<SelbeVioDeviceInfo, bool> deviceSelector) => false;

      public void Publish(SelbeVioDeviceInfo info, ISelbeVioDevice device)
      {
        CurrentInfo = info;
        CurrentDevice = device;
        infos.OnNext(info);
        devices.OnNext(device);
      }
    }

    public VisualizationDeviceTests()
    {
      StandInHidDevices.Add(hid);
      device = TestDevice.FromService(hid);
      // The stand-in sends no setup report, so the monitor's setup request times out.
      device.DefaultTimeout = 300;
      monitor = new ReactiveDeviceMonitor(selection, new DeviceDataService(), new ScreenUnitConverter(), false);
      info = new SelbeVioDeviceInfo(hid.DevicePath, "Touch24", DeviceMode.Normal, new SelbeVioVersion(1, 0), "SN-7", "SelbeVio");
      selection.Publish(info, device);
      buffer = new VisualizationBufferService(monitor);
      buffer.WhenAnyValue(b => b.DeviceModel).WhereNotNull().Subscribe(m => VisualizationLogParserTests.Unfinalized(m));
      Locator.CurrentMutable.RegisterConstant(buffer, typeof(VisualizationBufferService));
      // The monitor sends its setup request once it listens to the device's reports. Its
      // timeout clears the request queue, so the test's own requests (with a longer timeout)
      // start after it.
      Until(() => hid.FeatureReportsWritten.Count > 0).Wait();
      Task.Delay(700).Wait();
      device.DefaultTimeout = 5000;
    }

    public void Dispose()
    {
      Locator.CurrentMutable.UnregisterCurrent(typeof(VisualizationBufferService));
      buffer.Dispose();
      monitor.Dispose();
      device.Dispose();
      StandInHidDevices.Remove(hid);
    }

    private static async Task Until(Func<bool> condition)
    {
      var end = DateTime.UtcNow + Wait;
      while (!condition())
      {
        Assert.True(DateTime.UtcNow < end, "timed out");
        await Task.Delay(20);
      }
    }

    /// <summary>
    /// One combined angle packet: one blob (entry, exit, width, transparency) for a sensor. A
    /// frame is published when a packet of the next frame arrives; the first frame is dropped.
    /// </summary>
    private static byte[] AnglePacket(int frame, byte sensor, short entry, short exit, short width, short transparency)
    {
      var report = new byte[64];
      report[0] = (byte)InputReport.AngleCombinedData;
      BitConverter.GetBytes(entry).CopyTo(report, 1);
      BitConverter.GetBytes(exit).CopyTo(report, 3);
      BitConverter.GetBytes(width).CopyTo(report, 5);
      BitConverter.GetBytes(transparency).CopyTo(report, 7);
      report[58] = sensor;
      BitConverter.GetBytes((ushort)frame).CopyTo(report, 59);
      return report;
    }

    [Fact]
    public async Task BufferService_RecordsAngleFrames_PlaysThemBack_AndReloadsSavedLog()
    {
      Assert.True(await buffer.SetPlaybackMode(PlayMode.Live));
      Assert.False(buffer.Paused);
      var live = monitor.AngleReportObservable.Replay();
      using (live.Connect())
      {
        for (int frame = 1; frame <= 4; frame++)
          hid.EnqueueInputReport(AnglePacket(frame, 0, (short)(100 * frame), 0x5000, (short)(10 + frame), 30));
        var published = await live.Take(2).ToList().Timeout(Wait);
        await Until(() => buffer.GetSyncIdList().Count == 2);
        Assert.Equal(published.Select(a => (ulong)a.SyncId), buffer.GetSyncIdList());

        // Paused in Buffer, each frame index replays that recorded frame.
        Assert.True(await buffer.SetPlaybackMode(PlayMode.Buffer));
        Assert.True(buffer.Paused);
        var shown = new List<SelbeVioAngle>();
        using (buffer.BufferAngleReportObservable.Subscribe(shown.Add))
        {
          buffer.CurrentIndex = 1;
          buffer.CurrentIndex = 0;
        }
        var first = shown.Last();
        Assert.Equal((ulong)published[0].SyncId, buffer.CurrentKey);
        Assert.Equal((published[0].SyncId, published[0].Tick), (first.SyncId, first.Tick));
        Assert.Equal(published[0].Sensors[0].Blobs[0].EntryAngle, first.Sensors[0].Blobs[0].EntryAngle);
        Assert.Equal(published[0].Sensors[0].Blobs[0].BlobWidth, first.Sensors[0].Blobs[0].BlobWidth);
        Assert.False(first.Sensors[0].Blobs[0].ExitValid);
        // Injection playback cannot be paused from Buffer.
        Assert.False(await buffer.SetPlaybackMode(PlayMode.PlaybackPaused));
        Assert.Equal(PlayMode.Buffer, buffer.Mode);

        // The buffer saved as a log reloads from its folder as the frames to replay.
        var logs = Path.Combine(AppInfo.ApplicationDirectoryPath, "Logs");
        Directory.CreateDirectory(logs);
        File.Delete(Path.Combine(logs, "DeviceModel.json"));
        await buffer.SaveData();
        buffer.ClearData();
        Assert.Empty(buffer.GetSyncIdList());
        Assert.True(await buffer.LoadData(new FilePath { Path = logs, FileName = "LogData.json" }));
        Assert.Equal(published.Select(a => (ulong)a.SyncId), buffer.GetSyncIdList());
        // An invalid exit angle is sent back for injection with its flag bit restored.
        var injection = buffer.GetAngleInjectioData();
        Assert.Equal((short)0x5000, injection[0].Sensors[0].Blobs[0].ExitAngle);
        Assert.False(await buffer.LoadData(new FilePath { Path = string.Empty, FileName = "LogData.json" }));
      }
    }

    [Fact]
    public async Task BitPanel_RequestsIbit_AndItsModelTakesTheSummaryTheDeviceSends()
    {
      Assert.True(await buffer.SetPlaybackMode(PlayMode.Live));
      // The model the panel builds for the device once its setup is complete; the panel copies
      // it into its tables on the UI thread.
      using (var model = new BITModel(6, 4))
      {
        // The panel's changed-value flags are cleared through the WPF dispatcher 1.5 s after a
        // change, so the panel is kept here only for the request.
        using (var panel = new BITControlPanelViewModel(monitor, buffer, new SelbeVioSettings()))
        {
          Assert.Equal(new[] { "CBIT", "PBIT", "IBIT" }, panel.BITSummaryTable.Select(r => r.BITType));
          Assert.Equal("-", panel.BITSummaryTable[(int)BITSummaryTableTypes.ibit].TickString.WatchString);
          await panel.RequestIBIT.Execute().Timeout(Wait);
        }
        Assert.Contains(hid.OutputReportsWritten, r => r[0] == (byte)OutputReport.IBITTest);

        // IBIT summary: out-of-range fault; sensor 0 failed with score 5, sensor 2 scored 3;
        // linearity failed on sensor 1.
        var summary = new byte[64];
        summary[0] = (byte)InputReport.IBITSummary;
        summary[1] = 0x11;
        summary[2] = 0x02;
        BitConverter.GetBytes(1u | 5u << 6 | 3u << 14).CopyTo(summary, 3);
        hid.EnqueueInputReport(summary);

        await Until(() => model.IBITNeedsUpdating);
        Assert.True(model.IBITOutOfRangeFault);
        Assert.True(model.IBITLinearityFault);
        Assert.False(model.IBITLEDStuckOnFault);
        Assert.Equal(BITSummaryErrorBits.NoErrors, model.IBITOutOfRangeErrorBits);
        Assert.Equal(new List<bool> { true, false, false, false, false, false }, model.IBITOutOfRangeResults);
        Assert.Equal(new List<uint> { 5, 0, 3, 0, 0, 0 }, model.IBITOutOfRangeScore);
        Assert.Equal(8u, model.IBITOutOfRangeLEDScore);
        Assert.True(model.IBITLinearityResults[1]);
        Assert.Null(model.CBITTick);
      }
    }

    [Fact]
    public async Task BitPanel_MadeBeforeTheDevice_ShowsTheCommandsTheDeviceBrings()
    {
      selection.Publish(null, null);
      await Until(() => monitor.Device == null);
      using (var panel = new BITControlPanelViewModel(monitor, buffer, new SelbeVioSettings()))
      {
        // What a view bound to the panel before the device came sees of the IBIT button.
        var requestIbit = new List<ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit>>();
        using (panel.WhenAnyValue(p => p.RequestIBIT).Subscribe(requestIbit.Add))
        {
          selection.Publish(info, device);
          await Until(() => monitor.Device != null);
          Assert.NotNull(requestIbit.Last());
        }
      }
    }

    [Fact]
    public async Task DataInjection_ReadsDeviceLimits_AndSendsSelectedLedFrameInPackets()
    {
      // The device holds room for 2 angle and 3 LED frames, and LED data ready to play.
      hid.SetFeatureReport(new byte[] { (byte)InFeatureReport.DataInjectionSetup, 2, 3, 0, 1, 0, 0 });
      using (var injection = new DataInjectionTestViewModel(monitor, null))
      {
        Assert.True(injection.FirmwareSupported);
        await injection.RequeryDataInjectionConfig();
        Assert.Equal(3, injection.LEDInjectionFrameLimit);
        Assert.True(injection.LEDInjectionPlaybackReady);
        Assert.False(injection.PlaybackModeEnabled);

        // One frame of 31 LEDs for sensor 2; a negative delta is sent as 0.
        injection.SelectedTabIndex = 1;
        var frame = new LedData(0x10007, DebugLedMode.Delta) { Selected = true };
        var sensor = new SensorLEDValues(2);
        sensor.LEDs.AddRange(Enumerable.Range(1, 31).Select(i => i == 3 ? -4 : i));
        frame.Sensors.Add(sensor);
        injection.LEDInjectionData.Add(frame);
        Assert.Equal(7, frame.Id);

        await injection.SendLED.Execute().Timeout(Wait);

        var packets = hid.OutputReportsWritten.Where(r => r[0] == (byte)OutputReport.DebugLedData).ToList();
        Assert.Equal(2, packets.Count);
        Assert.Equal(new ushort[] { 1, 2, 0, 4 }, Enumerable.Range(0, 4).Select(i => BitConverter.ToUInt16(packets[0], 1 + 2 * i)));
        Assert.Equal(30, BitConverter.ToUInt16(packets[1], 1));
        Assert.Equal(31, BitConverter.ToUInt16(packets[1], 3));
        Assert.Equal(0, BitConverter.ToUInt16(packets[1], 5));
        Assert.Equal(2, packets[0][60]);
        // Flow control: frame slot 0, packet 1 and 2 (one-based) of 2.
        Assert.Equal(1 << 5 | 2, BitConverter.ToInt16(packets[0], 61));
        Assert.Equal(2 << 5 | 2, BitConverter.ToInt16(packets[1], 61));
        Assert.Equal(0, frame.PlaybackIndex);
      }
    }

    [Fact]
    public async Task DataInjection_StepWhilePlaying_SendsNewIndex()
    {
      hid.SetFeatureReport(new byte[] { (byte)InFeatureReport.DataInjectionSetup, 2, 3, 0, 1, 0, 0 });
      using (var injection = new DataInjectionTestViewModel(monitor, null))
      {
        injection.PlaybackModeEnabled = true;
        await injection.SendIncrement.Execute().Timeout(Wait);
        await Until(() => hid.OutputReportsWritten.Any(r => r[0] == (byte)OutputReport.DebugPlayBackData));
      }
    }

    [Fact]
    public async Task BlobDiagnostics_CountsBlobsOfLiveAngleFrames_AndClearsThem()
    {
      Assert.True(await buffer.SetPlaybackMode(PlayMode.Live));
      using (var blobs = new BlobDiagnosticsToolViewModel(monitor))
      using (blobs.Activator.Activate())
      {
        // Without a device configuration there are no cameras to count for; the counts of one
        // normal camera are what the tool builds for it.
        Assert.Empty(buffer.SensorBlobCounts);
        buffer.SensorBlobCounts.Add(new SensorBlobDiagnosticsModel(0, true));
        Assert.Equal(VisualizationViewModel.MAX_SHAPES, buffer.SensorBlobCounts[0].BlobCounts.Count);

        for (int frame = 1; frame <= 3; frame++)
          hid.EnqueueInputReport(AnglePacket(frame, 0, 100, 200, 5, 6));
        await Until(() => buffer.SensorBlobCounts[0].BlobCounts[0].Count == 1);
        hid.EnqueueInputReport(AnglePacket(4, 0, 100, 200, 5, 6));
        await Until(() => buffer.SensorBlobCounts[0].BlobCounts[0].Count == 2);

        // The shown count follows only when the visuals are updated.
        Assert.Equal(0ul, buffer.SensorBlobCounts[0].BlobCounts[0].VisualCount);
        blobs.UpdateVisuals();
        Assert.Equal(2ul, buffer.SensorBlobCounts[0].BlobCounts[0].VisualCount);
        Assert.Equal(0ul, buffer.SensorBlobCounts[0].BlobCounts[1].Count);

        await blobs.ClearBlobs.Execute().Timeout(Wait);
        Assert.Equal(0ul, buffer.SensorBlobCounts[0].BlobCounts[0].Count);
        // The device's rolling counter starts again too: frame 4 was counted before the clear,
        // frame 5 after it.
        hid.EnqueueInputReport(AnglePacket(5, 0, 100, 200, 5, 6));
        await Until(() => buffer.SensorBlobCounts[0].BlobCounts[0].Count == 3);
        hid.EnqueueInputReport(AnglePacket(6, 0, 100, 200, 5, 6));
        await Until(() => buffer.SensorBlobCounts[0].BlobCounts[0].Count == 1);
      }
    }

    [Fact]
    public async Task BitModel_TakesReplayedNoiseFrame_AndComputesNoiseStatisticsFromQualifyingReadings()
    {
      // A saved log holding one sensor-noise frame for 2 sensors and 2 LEDs. Sensor 1 gives an
      // absolute reading on LED 0 and an unexpected one on LED 1; neither counts.
      var noise = new BITSensorNoiseData(2, 2) { SyncId = 9, Tick = 90 };
      noise.SensorNoiseList[0][0] = new SensorNoiseType { NoiseValue = 100, DataExpected = true, GotData = true };
      noise.SensorNoiseList[0][1] = new SensorNoiseType { NoiseValue = 300, DataExpected = true, GotData = true };
      noise.SensorNoiseList[1][0] = new SensorNoiseType { NoiseValue = 50, AbsoluteNoiseValueFlag = true, DataExpected = true, GotData = true };
      noise.SensorNoiseList[1][1] = new SensorNoiseType { NoiseValue = 70, DataExpected = false, GotData = true };
      var folder = Path.Combine(Path.GetTempPath(), "selbevio-vis-" + Guid.NewGuid().ToString("N"));
      var log = new SortedList<ulong, VisualizationData> { { 9, new VisualizationData { BITSensorNoise = noise } } };
      Assert.True((await JsonHelper.WriteToFileAsync(Path.Combine(folder, "LogData.json"), log)).Successful);

      try
      {
        using (var model = new BITModel(2, 2))
        {
          Assert.True(await buffer.LoadData(new FilePath { Path = folder, FileName = "LogData.json" }));
          await Until(() => model.SensorNoiseSyncId == 9);

          Assert.Equal(100, model.SensorNoiseSensorMin[0]);
          Assert.Equal(300, model.SensorNoiseSensorMax[0]);
          Assert.Equal(200, model.SensorNoiseSensorAverage[0]);
          Assert.Equal(2, model.SensorNoiseSensorAverageGotDataCount[0]);
          // No qualifying reading: shown as not available.
          Assert.Equal(-1, model.SensorNoiseSensorMin[1]);
          Assert.Equal(-1, model.SensorNoiseSensorAverage[1]);
          Assert.Equal(1, model.BITData[0].SensorNoiseLEDCount);
          Assert.Equal(300, model.BITData[1].SensorNoiseLEDMax);
        }
      }
      finally
      {
        Directory.Delete(folder, true);
      }
    }
  }
}
