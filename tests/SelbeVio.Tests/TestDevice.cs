using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using HidLibrary;
using SelbeVio.Events;
using SelbeVio.Services;
using Xunit;

namespace SelbeVio.Tests
{
  /// <summary>
  /// A SelbeVioDevice on a stand-in HID device that the test answers like a device holding its
  /// settings: a settings write is stored and acknowledged, a read request is acknowledged and
  /// its report set to what was stored. A report id in Refuse is acknowledged with that state
  /// instead. Version 0x0100 (firmware 1.00) supports every settings report; version 0 is a
  /// device whose firmware is not known.
  /// </summary>
  internal sealed class TestDevice : IDisposable
  {
    private const byte Output = 0xF0;
    private const byte SubId = 0xF2;
    private const byte SubIdResponse = 0x40;
    private const byte SetupData = 0x03;
    private const byte ReadAck = 0x06;
    private const byte WriteAck = 0x07;

    public readonly StandInHidDevice Hid;
    public readonly SelbeVioDevice Device;
    public readonly Dictionary<byte, AcknowledgeState> Refuse = new Dictionary<byte, AcknowledgeState>();
    private readonly Dictionary<byte, byte[]> stored = new Dictionary<byte, byte[]>();

    /// <summary>A 64-byte report that starts with the given bytes.</summary>
    public static byte[] Report(params byte[] bytes)
    {
      var report = new byte[64];
      Array.Copy(bytes, report, bytes.Length);
      return report;
    }

    /// <summary>
    /// A touch report, first packet of its frame: slot 0 holds x, y and size (big-endian), slots
    /// 1 to 9 are empty (0x0FFF each).
    /// </summary>
    public static byte[] TouchReport(int x, int y, int size)
    {
      var report = Report((byte)InputReport.TouchData);
      for (int i = 1; i < 61; i += 2)
      {
        report[i] = 0x0F;
        report[i + 1] = 0xFF;
      }
      var values = new[] { x, y, size };
      for (int i = 0; i < 3; i++)
      {
        report[1 + 2 * i] = (byte)(values[i] >> 8);
        report[2 + 2 * i] = (byte)values[i];
      }
      return report;
    }

    public TestDevice(int version = 0x0100)
    {
      Hid = new StandInHidDevice("hid#vid_2453&pid_0100#test" + Guid.NewGuid().ToString("N"), version);
      Hid.FeatureReportWritten += Answer;
      StandInHidDevices.Add(Hid);
      Device = FromService(Hid);
    }

    /// <summary>
    /// The device SelbeVioService hands out for a plugged-in HID path (GetDevice(path, true, ...)):
    /// its device cache finds the stand-in and opens it. The service itself starts with SetupAPI
    /// detection, which needs Windows.
    /// </summary>
    public static SelbeVioDevice FromService(StandInHidDevice hid, string applicationPath = null)
    {
      var cacheType = typeof(SelbeVioService).GetNestedType("DeviceCache", BindingFlags.NonPublic);
      var cache = Activator.CreateInstance(cacheType, applicationPath ?? Path.GetTempPath());
      return (SelbeVioDevice)cacheType.GetMethod("GetOrAdd").Invoke(cache, new object[] { hid.DevicePath, true });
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

      var state = Refuse.TryGetValue(type, out var refused) ? refused : AcknowledgeState.Success;
      Hid.EnqueueInputReport(new byte[] { SetupData, read ? ReadAck : WriteAck, (byte)state, type });
    }

    public void Dispose()
    {
      Device.Dispose();
      StandInHidDevices.Remove(Hid);
    }
  }
}
