/*
 * Holds a device's description for the visualization as a reactive object that can be written to
 * JSON: name, version, frame size, sensor positions, LED, camera and grid counts, and debug
 * settings. Every property raises a change notification only when its value changes. Enum
 * properties are written to JSON as names. Runtime flags for pausing, pending sensor updates,
 * loading from a file and the per-sensor LED debug byte array are left out of JSON. The debug
 * flags are stored instead through SensorsLedDebugFlagsInt, which packs the array into one
 * integer. Disposing clears the sensor dictionary and releases two disposable groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using ReactiveUI;
using SelbeVio.Models;

namespace SelbeVio.Dashboard.Visualization.Models
{
	[JsonObject]
	public class VisualizationDeviceModel : ReactiveObject, IDisposable
	{
		private string deviceName;

		public string DeviceName
		{
			get => deviceName;
			set => this.RaiseAndSetIfChanged(ref deviceName, value);
		}
		private SelbeVioVersion deviceVersion;

		public SelbeVioVersion DeviceVersion
		{
			get => deviceVersion;
			set => this.RaiseAndSetIfChanged(ref deviceVersion, value);
		}

		private double frameHeightMM;

		public double FrameHeightMM
		{
			get => frameHeightMM;
			set => this.RaiseAndSetIfChanged(ref frameHeightMM, value);
		}

		private double frameWidthMM;

		public double FrameWidthMM
		{
			get => frameWidthMM;
			set => this.RaiseAndSetIfChanged(ref frameWidthMM, value);
		}

		private double frameAspectRatio;

		public double FrameAspectRatio
		{
			get => frameAspectRatio;
			set => this.RaiseAndSetIfChanged(ref frameAspectRatio, value);
		}

		private int numSensors;

		public int NumSensors
		{
			get => numSensors;
			set => this.RaiseAndSetIfChanged(ref numSensors, value);
		}

		/// <summary>
		/// Sensor positions keyed by an int index; cleared and set to null on dispose.
		/// </summary>
		private Dictionary<int, Point> sensorDictionary;

		public Dictionary<int, Point> SensorDictionary
		{
			get => sensorDictionary;
			set => this.RaiseAndSetIfChanged(ref sensorDictionary, value);
		}

		private int totalNumLeds;

		public int TotalNumLeds
		{
			get => totalNumLeds;
			set => this.RaiseAndSetIfChanged(ref totalNumLeds, value);
		}

		private int totalVertLeds;

		public int TotalVertLeds
		{
			get => totalVertLeds;
			set => this.RaiseAndSetIfChanged(ref totalVertLeds, value);
		}

		private SelbeVioAngleJsonObject beldazaBlobs;

		public SelbeVioAngleJsonObject BELDAZABlobs
		{
			get => beldazaBlobs;
			set => this.RaiseAndSetIfChanged(ref beldazaBlobs, value);
		}

		private bool pauseModel;

		[JsonIgnore]
		public bool PauseModel
		{
			get => pauseModel;
			set => this.RaiseAndSetIfChanged(ref pauseModel, value);
		}

		private bool sensorOrderCounterClockwise = true;

		public bool SensorOrderCounterClockwise
		{
			get => sensorOrderCounterClockwise;
			set => this.RaiseAndSetIfChanged(ref sensorOrderCounterClockwise, value);
		}

		private LedBarOrientation ledOrientation;

		[JsonConverter(typeof(StringEnumConverter))]
		public LedBarOrientation LEDOrientation
		{
			get => ledOrientation;
			set => this.RaiseAndSetIfChanged(ref ledOrientation, value);
		}
		private DebugLedMode debugLedMode;

		[JsonConverter(typeof(StringEnumConverter))]
		public DebugLedMode DebugLedMode
		{
			get => debugLedMode;
			set => this.RaiseAndSetIfChanged(ref debugLedMode, value);
		}

		private int rows;

		public int Rows
		{
			get => rows;
			set => this.RaiseAndSetIfChanged(ref rows, value);
		}

		private int columns;

		public int Columns
		{
			get => columns;
			set => this.RaiseAndSetIfChanged(ref columns, value);
		}

		private int numActiveCameras;

		public int NumActiveCameras
		{
			get => numActiveCameras;
			set => this.RaiseAndSetIfChanged(ref numActiveCameras, value);
		}

		private int numTotalCameras;

		public int NumTotalCameras
		{
			get => numTotalCameras;
			set => this.RaiseAndSetIfChanged(ref numTotalCameras, value);
		}

		private bool sensorsNeedsUpdating;

		[JsonIgnore]
		public bool SensorsNeedsUpdating
		{
			get => sensorsNeedsUpdating;
			set => this.RaiseAndSetIfChanged(ref sensorsNeedsUpdating, value);
		}
		private bool fromFile;

		[JsonIgnore]
		public bool FromFile
		{
			get => fromFile;
			set => this.RaiseAndSetIfChanged(ref fromFile, value);
		}


		/// <summary>
		/// One byte per debug flag, 60 in all; any non-zero byte counts as set.
		/// </summary>
		private byte[] sensorsLedDebugFlags = new byte[60];

		[JsonIgnore]
		public byte[] SensorsLedDebugFlags
		{
			get => sensorsLedDebugFlags;
			set => this.RaiseAndSetIfChanged(ref sensorsLedDebugFlags, value);
		}

		private long sensorsLedDebugFlagsInt;

		/// <summary>
		/// Serialized form of SensorsLedDebugFlags: deserializing this value runs the setter, which
		/// refills the array.
		/// </summary>
		public long SensorsLedDebugFlagsInt
		{
			get
			{
				// Recomputed from the array on every read, with bit i set when byte i is non-zero;
				// bytes 1,0,1 followed by zeros give 1 + 4 = 5. With all 60 flags set the result
				// is 2^60 - 1, which fits in a long.
				long SensorsLedDebugFlagsInt = 0;
				for (int i = 0; i < SensorsLedDebugFlags.Length; ++i)
				{
					SensorsLedDebugFlagsInt += SensorsLedDebugFlags[i] == 0 ? 0 : (long)Math.Pow(2, i);
				}
				return SensorsLedDebugFlagsInt;
			}
			set
			{
				// Convert.ToString gives the most significant digit first, so reversing puts bit i
				// at index i: 5 gives "101", and flags 0 and 2 are set.
				var flags = Convert
					.ToString(value, 2)
					.ToCharArray()
					.Reverse()
					.ToArray();

				// Flags beyond the value's digits are cleared. A negative value gives 64 digits,
				// cut to 60.
				var numFlags = Math.Min(flags.Length, SensorsLedDebugFlags.Length);

				for (int i = 0; i < SensorsLedDebugFlags.Length; i++)
					SensorsLedDebugFlags[i] = i >= numFlags || flags[i].Equals('0') ? (byte)0 : (byte)1;

				// The array is changed in place, and no notification is raised for
				// SensorsLedDebugFlags. This notification compares against the last value passed
				// to this setter, not against what the getter would return.
				this.RaiseAndSetIfChanged(ref sensorsLedDebugFlagsInt, value);
			}
		}
		private bool fullLEDData;

		public bool FullLEDData
		{
			get => fullLEDData;
			set => this.RaiseAndSetIfChanged(ref fullLEDData, value);
		}

		private ConnectionType? deviceConnectionType;

		[JsonConverter(typeof(StringEnumConverter))]
		public ConnectionType? DeviceConnectionType
		{
			get => deviceConnectionType;
			set => this.RaiseAndSetIfChanged(ref deviceConnectionType, value);
		}

		#region IDisposable Support

		private bool disposed; // To detect redundant calls
		private CompositeDisposable disposables = new CompositeDisposable();
		private CompositeDisposable deviceDisposables = new CompositeDisposable();

		/// <summary>
		/// The first call with disposing true clears the sensor dictionary and disposes both
		/// groups; from the finalizer only the disposed flag is set.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					(SensorDictionary)?.Clear();
					SensorDictionary = null;
					deviceDisposables.Dispose();
					disposables.Dispose();
				}
				disposed = true;
			}
		}
		~VisualizationDeviceModel()
		{
			// Do not change this code. Put cleanup code in Dispose(bool disposing) above.
			Dispose(false);
		}
		// This code added to correctly implement the disposable pattern.
		public void Dispose()
		{
			// Do not change this code. Put cleanup code in Dispose(bool disposing) above.
			Dispose(true);

			// Tells the runtime to skip the finalizer, because cleanup has already run.
			GC.SuppressFinalize(this);
		}
		#endregion IDisposable Support
	}



}
