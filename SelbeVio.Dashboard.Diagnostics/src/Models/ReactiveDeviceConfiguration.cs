/*
 * Builds a reactive view model of a device's cameras, sensor bars and LED bars, either from a live
 * DeviceConfiguration or from a media configuration file, and keeps per-LED status and a
 * good/neutral/bad summary current. Both constructors fill CameraList, SensorBarList and
 * LedBarList in the same perimeter order, then call createReactiveDeviceConfigDerivedCollections.
 * That method builds orientation-dependent views (left, right and bottom bars plus the two corner
 * bars) and subscribes to MessageBus camera and LED selection events that carry this InstanceId. A
 * CameraSelectedEvent creates LED view models from the event's readings, checks them against
 * limits from cfgFile, tallies LedSummary and then signals UpdateObservable. Child view models and
 * subscriptions are owned by one CompositeDisposable that Dispose releases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using ReactiveUI;
using Splat;
using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Core.Events;
using SelbeVio.Dashboard.Core.Models;
using SelbeVio.Dashboard.Diagnostics.ViewModels;
using SelbeVio.Models;
using SelbeVio.Services;

namespace SelbeVio.Dashboard.Diagnostics.Models
{
	public class ReactiveDeviceConfiguration : ReactiveObject, IDisposable
	{
		/// <summary>
		/// Sentinel reading: an LED whose Value equals this is classed NotConfigured in both status
		/// branches of the camera-selected handler.
		/// </summary>
		private const int NoLedValue = 32767;

		/// <summary>
		/// Per-LED tally bucket used only to count the LedSummary totals; neutral is the starting
		/// value for every position.
		/// </summary>
		private enum LedState : byte { good, bad, neutral }

		/// <summary>
		/// Created in createReactiveDeviceConfigDerivedCollections and fired once at the end of
		/// each handled CameraSelectedEvent, including the deselect event with Id -1.
		/// </summary>
		private Subject<Unit> updateObservable;
		/// <summary>
		/// Maps an LED id to its view model, so each id gets exactly one LedViewModel in LedList
		/// across repeated camera selections; entries are never removed.
		/// </summary>
		private Dictionary<int, LedViewModel> ledLookup = new Dictionary<int, Diagnostics.ViewModels.LedViewModel>();
		/// <summary>
		/// Lets only one run of the async CameraSelectedEvent handler proceed at a time. Subscribe
		/// does not await an async lambda, so without it a second event could start while the first
		/// is awaiting its parallel status pass.
		/// </summary>
		private readonly SemaphoreSlim cameraSelectedGate = new SemaphoreSlim(1, 1);

		public IObservable<Unit> UpdateObservable => updateObservable;

		public LedSummary LedSummary { get; private set; }

		private string deviceName = string.Empty;

		public string DeviceName
		{
			get => deviceName;
			set => this.RaiseAndSetIfChanged(ref deviceName, value);
		}

		private SelbeVioVersion deviceVersion = new SelbeVioVersion();

		public SelbeVioVersion DeviceVersion
		{
			get => deviceVersion;
			set => this.RaiseAndSetIfChanged(ref deviceVersion, value);
		}

		private LedBarOrientation ledBarOrientation;

		public LedBarOrientation LedBarOrientation
		{
			get => ledBarOrientation;
			set => this.RaiseAndSetIfChanged(ref ledBarOrientation, value);
		}

		private LedBarOrientation ledBarOrientationFileDefault;

		public LedBarOrientation LedBarOrientationFileDefault
		{
			get => ledBarOrientationFileDefault;
			set => this.RaiseAndSetIfChanged(ref ledBarOrientationFileDefault, value);
		}

		private bool frameFlipped;

		public bool FrameFlipped
		{
			get => frameFlipped;
			set => this.RaiseAndSetIfChanged(ref frameFlipped, value);
		}

		private Guid instanceId = Guid.Empty;

		public Guid InstanceId
		{
			get => instanceId;
			set => this.RaiseAndSetIfChanged(ref instanceId, value);
		}

		private int totalLeds;

		public int TotalLeds
		{
			get => totalLeds;
			set => this.RaiseAndSetIfChanged(ref totalLeds, value);
		}

		private int totalLedsVertical;

		public int TotalLedsVertical
		{
			get => totalLedsVertical;
			set => this.RaiseAndSetIfChanged(ref totalLedsVertical, value);
		}

		private int totalCameras;

		public int TotalCameras
		{
			get => totalCameras;
			set => this.RaiseAndSetIfChanged(ref totalCameras, value);
		}

		private int activeCameras;

		public int ActiveCameras
		{
			get => activeCameras;
			set => this.RaiseAndSetIfChanged(ref activeCameras, value);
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

		private bool fromFile;
		/// <summary>
		/// The top-left and top-right corner bars, kept so the corner properties can swap them when
		/// the orientation changes.
		/// </summary>
		private LedBarViewModel Zone2LedBar;
		private LedBarViewModel Zone4LedBar;
		/// <summary>
		/// Source of LED limits for status checks. When null, statuses come from the readings
		/// alone, as with VisibilityUsage.Always.
		/// </summary>
		private DeviceMediaConfiguration cfgFile;

		public bool FromFile
		{
			get => fromFile;
			set => this.RaiseAndSetIfChanged(ref fromFile, value);
		}

		/// <summary>
		/// -1 means no LED is selected; it is reset to -1 on every camera event and set from
		/// LedSelectedEvent.
		/// </summary>
		private int selectedLed = -1;

		public int SelectedLed
		{
			get => selectedLed;
			set => this.RaiseAndSetIfChanged(ref selectedLed, value);
		}

		private bool cameraSelected;

		public bool CameraSelected
		{
			get => cameraSelected;
			set => this.RaiseAndSetIfChanged(ref cameraSelected, value);
		}

		public ReactiveList<CameraViewModel> CameraList { get; private set; }

		public ReactiveList<SensorBarViewModel> SensorBarList { get; private set; }

		public ReactiveList<LedViewModel> LedList { get; private set; }

		public ReactiveList<LedBarViewModel> LedBarList { get; private set; }

		public IReactiveDerivedList<SensorBarViewModel> SensorBars { get; private set; }
		public IReactiveDerivedList<LedBarViewModel> LeftLedBars { get; private set; }

		/// <summary>
		/// Clockwise shows the Zone4 bar on the left, and CounterClockwise shows the Zone2 bar.
		/// </summary>
		private ObservableAsPropertyHelper<LedBarViewModel> leftCornerLedBar;

		public LedBarViewModel LeftCornerLedBar => leftCornerLedBar.Value;

		public IReactiveDerivedList<LedBarViewModel> BottomLedBars { get; private set; }

		public LedBarViewModel RightCornerLedBar => rightCornerLedBar.Value;

		public IReactiveDerivedList<LedBarViewModel> RightLedBars { get; private set; }

		private ObservableAsPropertyHelper<LedBarViewModel> rightCornerLedBar;

		private readonly CompositeDisposable disposables = new CompositeDisposable();

		private bool disposed;

		/// <summary>
		/// Constructor for dynamically configuring the Render sources
		/// </summary>
		/// <param name="config">Dynamic configuration to use for updating</param>
		/// <param name="file">Media configuration read from file</param>
		public ReactiveDeviceConfiguration(DeviceConfiguration config, DeviceMediaConfiguration file, string deviceName, SelbeVioVersion deviceVersion, IObservable<StrobeOrientation> strobeDirection)
		{
			DeviceName = deviceName;
			DeviceVersion = deviceVersion;
			cfgFile = file;

			ActiveCameras = config.ActiveCameras;
			Rows = config.Rows;
			columns = config.Columns;

			// With FromFile false, each call to UpdateReactiveDeviceConfig resets the camera
			// states.
			FromFile = false;

			// Only an explicit CounterClockwise in the file selects that direction; a null file or
			// any other value falls back to Clockwise.
			if(file != null && file.LEDOrientation == LedBarOrientation.CounterClockwise)
			{
				LedBarOrientationFileDefault = LedBarOrientation.CounterClockwise;
			}
			else
			{
				LedBarOrientationFileDefault = LedBarOrientation.Clockwise;
			}

			LedBarOrientation = LedBarOrientationFileDefault;

			// The strobe direction overrides the file default, and any value other than the two
			// explicit directions restores that default. FrameFlipped is true exactly when the
			// resulting orientation differs from the default; for example, default Clockwise with
			// strobe CounterClockwise gives flipped.
			strobeDirection.Subscribe(sd =>
			{
				if (sd == StrobeOrientation.Clockwise)
				{
					LedBarOrientation = LedBarOrientation.Clockwise;
				}
				else if (sd == StrobeOrientation.CounterClockwise)
				{
					LedBarOrientation = LedBarOrientation.CounterClockwise;
				}
				else
				{
					LedBarOrientation = LedBarOrientationFileDefault;
				}

				if (LedBarOrientation == LedBarOrientationFileDefault)
				{
					FrameFlipped = false;
				}
				else
				{
					FrameFlipped = true;
				}

			}).DisposeWith(disposables);

			// Shared by every sensor bar, LED bar and derived view, so all of them follow the same
			// LedBarOrientation changes.
			var orientationObservable =
				this.WhenAnyValue(dc => dc.LedBarOrientation);

			// A fresh id per instance; MessageBus events carry it, so several configurations can
			// coexist without reacting to each other's events.
			InstanceId = Guid.NewGuid();

			TotalLeds = config.GetTotalLeds();

			// Counts one vertical side only; the two sides together hold twice this.
			TotalLedsVertical = config.VerticalLeds * config.Rows;

			// Camera ids run from 0 to TotalCameras-1, and each CameraViewModel is sized for all
			// LEDs.
			TotalCameras = config.SensorBars.Count * config.CamerasPerSensorBar;

			int i;

			CameraList = new ReactiveList<CameraViewModel>();
			for (i = 0; i < TotalCameras; i++)
			{
				CameraList.Add(new CameraViewModel(i, TotalLeds, InstanceId).DisposeWith(disposables));
			}
			CameraList.ChangeTrackingEnabled = true;

			SensorBarList = new ReactiveList<SensorBarViewModel>();
			foreach (var sb in config.SensorBars)
			{
				SensorBarList.Add(new SensorBarViewModel(sb.Id, config.CamerasPerSensorBar, CameraList, orientationObservable, sb.Version, InstanceId).DisposeWith(disposables));
			}
			SensorBarList.ChangeTrackingEnabled = true;

			LedList = new ReactiveList<LedViewModel>();
			LedList.ChangeTrackingEnabled = true;

			LedBarList = new ReactiveList<LedBarViewModel>();

			// index becomes the bar Id and posIndex the first LED position of the bar. Bars go
			// around the perimeter: left side (Zone1), top-left corner (Zone2), top (Zone3),
			// top-right corner (Zone4), right side (Zone5). Example: Rows 2, VerticalLeds 10,
			// CornerLeds 3, Columns 1, HorizontalLeds 20 gives start positions 0, 10, 20, 23, 43,
			// 46, 56, and posIndex ends at 66.
			var index = 0;
			var posIndex = 0;
			//Left Side
			for (i = 0; i < config.Rows; i++)
			{
				LedBarList.Add(new LedBarViewModel(index++, LedBarZone.Zone1, posIndex, config.VerticalLeds, LedList, orientationObservable).DisposeWith(disposables));

				posIndex += config.VerticalLeds;
			}

			//Top-Left
			LedBarList.Add(Zone2LedBar = new LedBarViewModel(index++, LedBarZone.Zone2, posIndex, config.CornerLeds, LedList, orientationObservable).DisposeWith(disposables));

			posIndex += config.CornerLeds;

			//Top
			for (i = 0; i < config.Columns; i++)
			{
				LedBarList.Add(new LedBarViewModel(index++, LedBarZone.Zone3, posIndex, config.HorizontalLeds, LedList, orientationObservable).DisposeWith(disposables));

				posIndex += config.HorizontalLeds;
			}

			//Top-Right
			LedBarList.Add(Zone4LedBar = new LedBarViewModel(index++, LedBarZone.Zone4, posIndex, config.CornerLeds, LedList, orientationObservable).DisposeWith(disposables));

			posIndex += config.CornerLeds;

			//Right Side
			for (i = 0; i < config.Rows; i++)
			{
				LedBarList.Add(new LedBarViewModel(index++, LedBarZone.Zone5, posIndex, config.VerticalLeds, LedList, orientationObservable).DisposeWith(disposables));

				posIndex += config.VerticalLeds;
			}

			LedBarList.ChangeTrackingEnabled = true;

			// Must run last, because it reads Zone2LedBar, Zone4LedBar and the lists built above.
			createReactiveDeviceConfigDerivedCollections(orientationObservable);
		}


		/// <summary>
		/// Constructor for statically configured device from a _dmc.txt file
		/// </summary>
		public ReactiveDeviceConfiguration(DeviceMediaConfiguration file)
		{
			DeviceName = SelbeVioUtil.GetMediaName(file.Type);
			DeviceVersion = file.Version;

			// With VisibilityUsage.Always no limits are looked up. Otherwise limits are fetched
			// from IDeviceDataService by name and version, and a failed lookup also leaves cfgFile
			// null.
			if (file.VisibilityUsage == VisibilityUsage.Always)
			{
				cfgFile = null;
			}
			else
			{
				var cfgServiceResult = Locator.Current.GetService<IDeviceDataService>().GetDeviceConfiguration(DeviceName, DeviceVersion);
				if (cfgServiceResult.Successful)
				{
					cfgFile = cfgServiceResult.Data;
				}
				else
				{
					cfgFile = null;
				}
			}

			// Every camera the file describes counts as active.
			ActiveCameras = (file.SensorBars.Count * file.CamerasPerSensorBar);
			Rows = file.Rows;
			columns = file.Columns;

			// With FromFile true, UpdateReactiveDeviceConfig does nothing and returns false.
			FromFile = true;

			// There is no strobe observable here, so the orientation comes only from the file
			// unless the public setter changes it later.
			if(file != null && file.LEDOrientation == LedBarOrientation.CounterClockwise)
			{
				LedBarOrientation = LedBarOrientation.CounterClockwise;
			}
			else
			{
				LedBarOrientation = LedBarOrientation.Clockwise;
			}

			var orientationObservable = this.WhenAnyValue(dc => dc.LedBarOrientation);

			InstanceId = Guid.NewGuid();

			//Left + Right + Top + Left corners
			TotalLeds = (file.Rows * file.VerticalLeds * 2) + (file.Columns * file.HorizontalLeds) + (file.CornerLeds * 2);

			TotalLedsVertical = file.Rows * file.VerticalLeds;

			TotalCameras = file.SensorBars.Count * file.CamerasPerSensorBar;

			CameraList = new ReactiveList<CameraViewModel>();
			for (var i = 0; i < TotalCameras; i++)
			{
				var camera = new CameraViewModel(i, TotalLeds, InstanceId).DisposeWith(disposables);

				// A camera is Connected only when the file has an entry with its id.
				if (file.GetCameraById(camera.Id) != null)
				{
					camera.SensorState = CameraState.Connected;
				}
				else
				{
					camera.SensorState = CameraState.Disconnected;
				}

				CameraList.Add(camera);
				// When a camera becomes Selected, this publishes that camera's LEDs from the file
				// as a CameraSelectedEvent for this instance, and the shared handler then computes
				// the statuses.
				camera.WhenAnyValue(x => x.SensorState).ObserveOn(RxApp.MainThreadScheduler)
					.Subscribe(x =>
					{
						if (camera.SensorState == CameraState.Selected)
							MessageBus.Current.SendMessage(new CameraSelectedEvent(camera.Id, file.GetCameraById(camera.Id).Leds, InstanceId));
					}).DisposeWith(disposables);
			}
			CameraList.ChangeTrackingEnabled = true;

			SensorBarList = new ReactiveList<SensorBarViewModel>();
			for (var i = 0; i < file.SensorBars.Count; i++)
			{
				var sb = new SensorBarViewModel(file.SensorBars[i].Id, file.CamerasPerSensorBar, CameraList, orientationObservable, file.SensorBars[i].Version, InstanceId).DisposeWith(disposables);
				SensorBarList.Add(sb);
			}

			// Sensor bars are processed in parallel, one bar per iteration. Each bar is marked
			// Connected, and each file camera's LED readings are copied into the matching camera
			// of that bar.
			Parallel.For(0, file.SensorBars.Count, i =>
			{
				SensorBarList[i].Status = SensorBarStatus.Connected;

				for (var c = 0; c < file.SensorBars[i].Cameras.Count; c++)
				{
					if (file.SensorBars[i].Cameras[c] != null)
					{
						// The camera is matched by Id within the bar. If no id matches, camIndex
						// stays 0 and the bar's first camera receives the data.
						var camIndex = 0;

						for (var n = 0; n < SensorBarList[i].Cameras.Count; n++)
						{
							if (SensorBarList[i].Cameras[n].Id == file.SensorBars[i].Cameras[c].Id)
							{
								camIndex = n;
								break;
							}
						}

						SensorBarList[i].Cameras[camIndex].SensorState = CameraState.Connected;
						// TotalLeds is overwritten with the file camera's LED count, and the LEDs
						// are appended to the camera's existing Leds collection.
						SensorBarList[i].Cameras[camIndex].TotalLeds = file.SensorBars[i].Cameras[c].Leds.Count;
						for (var l = 0; l < SensorBarList[i].Cameras[camIndex].TotalLeds; l++)
						{
							SensorBarList[i].Cameras[camIndex].Leds.Add(file.SensorBars[i].Cameras[c].Leds[l]);
						}
					}
				}
			});

			SensorBarList.ChangeTrackingEnabled = true;

			LedList = new ReactiveList<LedViewModel>();
			LedList.ChangeTrackingEnabled = true;

			LedBarList = new ReactiveList<LedBarViewModel>();

			// Same perimeter layout and position arithmetic as the live constructor.
			var index = 0;
			var posIndex = 0;
			//Left Side
			for (var i = 0; i < file.Rows; i++)
			{
				LedBarList.Add(new LedBarViewModel(index++, LedBarZone.Zone1, posIndex, file.VerticalLeds, LedList, orientationObservable).DisposeWith(disposables));

				posIndex += file.VerticalLeds;
			}

			//Top-Left
			LedBarList.Add(Zone2LedBar = new LedBarViewModel(index++, LedBarZone.Zone2, posIndex, file.CornerLeds, LedList, orientationObservable).DisposeWith(disposables));

			posIndex += file.CornerLeds;

			//Top
			for (var i = 0; i < file.Columns; i++)
			{
				LedBarList.Add(new LedBarViewModel(index++, LedBarZone.Zone3, posIndex, file.HorizontalLeds, LedList, orientationObservable).DisposeWith(disposables));

				posIndex += file.HorizontalLeds;
			}

			//Top-Right
			LedBarList.Add(Zone4LedBar = new LedBarViewModel(index++, LedBarZone.Zone4, posIndex, file.CornerLeds, LedList, orientationObservable).DisposeWith(disposables));

			posIndex += file.CornerLeds;

			//Right Side
			for (var i = 0; i < file.Rows; i++)
			{
				LedBarList.Add(new LedBarViewModel(index++, LedBarZone.Zone5, posIndex, file.VerticalLeds, LedList, orientationObservable).DisposeWith(disposables));

				posIndex += file.VerticalLeds;
			}

			LedBarList.ChangeTrackingEnabled = true;

			createReactiveDeviceConfigDerivedCollections(orientationObservable);
		}

		/// <summary>
		/// Used to update the ReactiveDeviceConfiguration Lists for a DirectShow Render Source
		/// </summary>
		/// <returns>Bool indicating whether the Source is finished being initialized</returns>
		public bool UpdateReactiveDeviceConfig()
		{
			// File-backed configurations keep their loaded state, so nothing is reset.
			if (FromFile)
			{
				return false;
			}

			// Publishing id -1 makes the handler clear CameraSelected and fire UpdateObservable
			// without recomputing any LEDs. CameraList[0] is read, so at least one camera must
			// exist.
			MessageBus.Current.SendMessage(new CameraSelectedEvent(-1, CameraList[0].Leds, InstanceId));

			//Reset the camera selection indicators and Values, since the dynamically allocated objects
			//do not keep track of the last values
			foreach (var c in CameraList)
			{
				c.SensorState = CameraState.Disconnected;
				c.Leds.Clear();
			}

			return true;
		}

		/// <summary>
		/// Selects the next available camera and makes it the current camera
		/// </summary>
		/// <param name="key">The key used to determine which direction to move thru camera IDs</param>
		public void SelectCamera(string key)
		{
			// First looks for the currently selected camera. Without one, it picks the first
			// camera that is not Disconnected. With one, it steps through the list, wrapping at
			// both ends, until it reaches a camera that is not Disconnected or has tried every
			// position once.
			var index = 0;
			var foundCameraSelected = false;
			for (; index < CameraList.Count; index++)
			{
				if (CameraList[index].SensorState == CameraState.Selected)
				{
					foundCameraSelected = true;
					break;
				}
			}

			if (!foundCameraSelected)
			{
				for (index = 0; index < CameraList.Count; index++)
				{
					if (CameraList[index].SensorState != CameraState.Disconnected)
					{
						break;
					}
				}
			}
			else
			{
				// Right adds +1 when CounterClockwise and -1 when Clockwise, and Left does the
				// reverse. Example: 4 cameras, Clockwise, selected index 0, key "Right" gives -1,
				// which wraps to 3. Any other key leaves index unchanged, so the selected camera
				// is selected again.
				var direction = LedBarOrientation == LedBarOrientation.CounterClockwise ? 1 : -1;
				for (var repetitions = CameraList.Count; repetitions > 0; repetitions--)
				{
					if (key.Equals("Right"))
					{
						index += direction;

					}
					else if (key.Equals("Left"))
					{
						index -= direction;
					}

					if (index < 0)
					{
						index = CameraList.Count - 1;
					}
					else if (index >= CameraList.Count)
					{
						index = 0;
					}

					if (CameraList[index].SensorState != CameraState.Disconnected)
					{
						break;
					}
				}
			}

			// Reached when no camera was selected and every camera is Disconnected or the list is
			// empty; nothing is executed then.
			if (index >= CameraList.Count)
			{
				return;
			}

			CameraList[index].SelectCamera.Execute(Unit.Default);
		}

		private void createReactiveDeviceConfigDerivedCollections(IObservable<LedBarOrientation> orientationObservable)
		{
			// DashboardSettings supplies the LED brushes and must be registered with the Splat
			// locator before construction.
			var dashboardSettings = Locator.Current.GetService<DashboardSettings>();

			LedSummary = new LedSummary(dashboardSettings.GoodLEDColorBrush, dashboardSettings.NeutralLEDColorBrush, dashboardSettings.BadLEDColorBrush)
				.DisposeWith(disposables);

			updateObservable = new Subject<Unit>().DisposeWith(disposables);

			// Sensor bars are sorted by descending Id when Clockwise and by ascending Id
			// otherwise; signalReset re-sorts them on each orientation change.
			SensorBars = SensorBarList.CreateDerivedCollection(
				s => s,
				filter: s => true,
				orderer: (l, r) =>
				{
					return LedBarOrientation == LedBarOrientation.Clockwise ? r.Id.CompareTo(l.Id) : l.Id.CompareTo(r.Id);
				}, signalReset: orientationObservable, scheduler: RxApp.MainThreadScheduler
			).DisposeWith(disposables);

			// The left column shows the Zone5 (right side) bars when Clockwise and the Zone1 bars
			// otherwise, so the perimeter is mirrored with orientation.
			LeftLedBars = LedBarList.CreateDerivedCollection(
				l => l,
				filter: l => { return LedBarOrientation == LedBarOrientation.Clockwise ? l.Zone == LedBarZone.Zone5 : l.Zone == LedBarZone.Zone1; },
				orderer: (l, r) =>
				{
					return LedBarOrientation == LedBarOrientation.Clockwise ? r.Id.CompareTo(l.Id) : l.Id.CompareTo(r.Id);
				},
				scheduler: RxApp.MainThreadScheduler
			).DisposeWith(disposables);

			// The corner bars swap with orientation: Clockwise puts Zone4 on the left and Zone2 on
			// the right, and CounterClockwise does the reverse.
			orientationObservable
				.Select(orientation => orientation == LedBarOrientation.Clockwise ? Zone4LedBar : Zone2LedBar)
				.ObserveOn(RxApp.MainThreadScheduler).ToProperty(this, x => x.LeftCornerLedBar, out leftCornerLedBar).DisposeWith(disposables);

			// The top bars (Zone3) fill the bottom row, reversed by Id when Clockwise.
			BottomLedBars = LedBarList.CreateDerivedCollection(
				l => l,
				filter: l => l.Zone == LedBarZone.Zone3,
				orderer: (l, r) =>
				{
					return LedBarOrientation == LedBarOrientation.Clockwise ? r.Id.CompareTo(l.Id) : l.Id.CompareTo(r.Id);
				},
				scheduler: RxApp.MainThreadScheduler
			).DisposeWith(disposables);

			orientationObservable
				.Select(orientation => orientation == LedBarOrientation.Clockwise ? Zone2LedBar : Zone4LedBar)
				.ObserveOn(RxApp.MainThreadScheduler).ToProperty(this, x => x.RightCornerLedBar, out rightCornerLedBar).DisposeWith(disposables);

			// Mirrors LeftLedBars with the opposite order: ascending Id when Clockwise, descending
			// otherwise.
			RightLedBars = LedBarList.CreateDerivedCollection(
				lb => lb,
				filter: lb => { return LedBarOrientation == LedBarOrientation.Clockwise ? lb.Zone == LedBarZone.Zone1 : lb.Zone == LedBarZone.Zone5; },
				orderer: (l, r) =>
				{
					return LedBarOrientation == LedBarOrientation.Clockwise ? l.Id.CompareTo(r.Id) : r.Id.CompareTo(l.Id);
				},
				scheduler: RxApp.MainThreadScheduler
			).DisposeWith(disposables);

			// Only events for this InstanceId are handled, and they are observed on the UI
			// scheduler.
			MessageBus.Current
				.Listen<CameraSelectedEvent>()
				.Where(c => c.InstanceId == InstanceId)
				.ObserveOn(RxApp.MainThreadScheduler).Subscribe(async e =>
				{
					// Camera events are handled one at a time, so a run never overlaps the previous one.
					await cameraSelectedGate.WaitAsync();
					try
					{
					// The first time a camera is selected, we need to populate all LEDs and provide the list with all
					// Led definitions; subsequent camera selects only need to re-populate the available LEDs
					var LedStatesList = new List<LedState>();
					for (var led = 0; led < TotalLeds; led++)
					{
						LedStatesList.Add(LedState.neutral);
					}

					// The selection is cleared on every camera event; the observable created below
					// feeds each newly created LedViewModel.
					SelectedLed = -1;

					var selectedLedObservable = this.WhenAnyValue(vm => vm.SelectedLed);

					// Id -1 is the deselect signal sent by UpdateReactiveDeviceConfig; LEDs and
					// the summary keep their previous values.
					if (e.Id == -1)
					{
						CameraSelected = false;
					}
					else
					{
						// Limits for this camera, or null when there is no cfgFile or it has no
						// entry for this id.
						var cfgLeds = cfgFile?.GetCameraById(e.Id)?.Leds;
						foreach (var ledBar in LedBarList)
						{
							// Each bar takes the event's LEDs that it contains. View models for
							// new ids are created here, before the parallel pass looks them up in
							// ledLookup.
							var ledsInBar = e.Leds.Where(l => ledBar.ContainsLed(l.Id)).ToList();
							foreach (var led in ledsInBar)
							{
								if (!ledLookup.TryGetValue(led.Id, out var lvm))
								{
									lvm = new LedViewModel(led.Id, selectedLedObservable, dashboardSettings.SelectedLEDColorBrush, dashboardSettings.GoodLEDColorBrush, dashboardSettings.NeutralLEDColorBrush, dashboardSettings.BadLEDColorBrush, InstanceId);
									LedList.Add(lvm);
									ledLookup.Add(led.Id, lvm);
								}
							}

							// The per-LED status pass runs on a pool thread through
							// Task.Factory.StartNew. Each bar is awaited before the next bar is
							// handled.
							await Task.Factory.StartNew(() => Parallel.ForEach(ledsInBar, led =>
							{
								// GroupVisibility is true when any non-Disconnected camera on any
								// sensor bar reports this LED as visible. The loops stop at the
								// first such camera, and a camera with no LED data contributes
								// false.
								var camHasValue = false;
								foreach (var sb in SensorBarList)
								{
									foreach (var c in sb.Cameras)
									{
										if (c.SensorState != CameraState.Disconnected)
										{
											camHasValue |= (c.Leds.Count > 0 ? c.Leds[led.Id].Visibility : false);
										}

										if (camHasValue)
											break;
									}

									if (camHasValue)
										break;
								}

								ledLookup.TryGetValue(led.Id, out var lvm);

								lvm.Value = led.Value;
								lvm.Visibility = led.Visibility;
								lvm.GroupVisibility = camHasValue;

								var cfg = cfgLeds?.Find(l => l.Id == led.Id);
								if (cfg != null)
								{
									lvm.Min = cfg.Min;
									lvm.Max = cfg.Max;
								}
								else
								{
									// With no limit entry, Min and Max both become 0.
									lvm.Min = 0;
									lvm.Max = 0;
								}

								// Without limits (no cfgFile, or VisibilityUsage.Always), the
								// status is chosen in this order: the sentinel value, then group
								// visibility, then the LED's own visibility.
								if ((cfgFile != null && cfgFile.VisibilityUsage == VisibilityUsage.Always) || cfgFile == null)
								{
									if (lvm.Value == NoLedValue)
									{
										lvm.Status = LedVisibilityStatus.NotConfigured;
									}
									else if (!lvm.GroupVisibility)
									{
										lvm.Status = LedVisibilityStatus.Masked;
									}
									else if (!lvm.Visibility)
									{
										lvm.Status = LedVisibilityStatus.LedOffVisibleOff;
									}
									else
									{
										lvm.Status = LedVisibilityStatus.LedOnVisibleOn;
									}
								}
								else
								{
									// With limits, the checks run in order: no limit file, missing
									// config entry, sentinel value, configured not visible, below
									// Min, above Max, configured visible but not seen, otherwise
									// Good. Example: Min 10, Max 50, Value 60, visible in config
									// gives LedGreaterThanMax.
									if (cfgFile.HasLimitFile == false)
									{
										lvm.Status = LedVisibilityStatus.LedOffVisibleOn;
									}
									else if (cfgLeds == null || cfg == null)
									{
										lvm.Status = LedVisibilityStatus.ConfigMismatch;
									}
									else if (lvm.Value == NoLedValue)
									{
										lvm.Status = LedVisibilityStatus.NotConfigured;
									}
									else if (!cfg.Visibility)
									{
										lvm.Status = LedVisibilityStatus.LedOffVisibleOff;
									}
									else if (lvm.Value < lvm.Min)
									{
										lvm.Status = LedVisibilityStatus.LedLessThanMin;
									}
									else if (lvm.Value > lvm.Max)
									{
										lvm.Status = LedVisibilityStatus.LedGreaterThanMax;
									}
									else if (cfg.Visibility && !lvm.Visibility)
									{
										lvm.Status = LedVisibilityStatus.LedOffVisibleErrorX;
									}
									else
									{
										lvm.Status = LedVisibilityStatus.Good;
									}
								}

								// Folds each status into the three summary buckets; for example,
								// LedOffVisibleOn counts as neutral and Masked counts as bad.
								switch (lvm.Status)
								{
									case LedVisibilityStatus.Good:
									case LedVisibilityStatus.LedOnVisibleOn:
										LedStatesList[lvm.Id] = LedState.good;
										break;
									case LedVisibilityStatus.LedLessThanMin:
									case LedVisibilityStatus.LedGreaterThanMax:
									case LedVisibilityStatus.LedOffVisibleErrorX:
									case LedVisibilityStatus.LedOnVisibleOff:
									case LedVisibilityStatus.Masked:
										LedStatesList[lvm.Id] = LedState.bad;
										break;
									case LedVisibilityStatus.LedOffVisibleOff:
									case LedVisibilityStatus.ConfigMismatch:
									case LedVisibilityStatus.NotConfigured:
									case LedVisibilityStatus.LedOffVisibleOn:
										LedStatesList[lvm.Id] = LedState.neutral;
										break;
								}
							}));
						}
						// Every slot is counted, so Good + Neutral + Bad equals TotalLeds, and
						// LEDs absent from the event count as neutral.
						var goodCount = 0;
						var neutralCount = 0;
						var badCount = 0;
						foreach (var state in LedStatesList)
						{
							if (state == LedState.good)
							{
								goodCount++;
							}
							else if (state == LedState.bad)
							{
								badCount++;
							}
							else
							{
								neutralCount++;
							}
						}

						LedSummary.Good = goodCount;
						LedSummary.Neutral = neutralCount;
						LedSummary.Bad = badCount;

						CameraSelected = true;
					}

					// Fired for both deselection and selection; on selection it comes after the
					// summary is updated.
					updateObservable.OnNext(Unit.Default);
					}
					finally
					{
						// Released in finally, so an exception in the handler does not leave later
						// camera events waiting forever.
						cameraSelectedGate.Release();
					}

				}).DisposeWith(disposables);

			// Copies the LED chosen elsewhere into SelectedLed, which every LedViewModel observes.
			MessageBus.Current.Listen<LedSelectedEvent>()
				.Where(e => e.InstanceId == InstanceId)
				.ObserveOn(RxApp.MainThreadScheduler).Subscribe(e =>
				{
					SelectedLed = e.Id;
				}).DisposeWith(disposables);
		}

		/// <summary>
		/// Carries only ActiveCameras, Rows and Columns; LED counts and sensor bars are not copied.
		/// </summary>
		public static DeviceConfiguration ReactiveDeviceConfigurationToDeviceConfiguration(ReactiveDeviceConfiguration rdc)
		{
			return new DeviceConfiguration()
			{
				ActiveCameras = rdc.ActiveCameras,
				Rows = rdc.Rows,
				Columns = rdc.Columns
			};
		}

		/// <summary>
		/// Builds the configuration through the file constructor.
		/// </summary>
		public static ReactiveDeviceConfiguration DeviceMediaConfigurationToReactiveDeviceConfiguration(DeviceMediaConfiguration dmc)
		{
			var diagVM = Locator.Current.GetService<DiagnosticsViewModel>();

			var rdcfg = new ReactiveDeviceConfiguration(dmc);

			return rdcfg;
		}

		#region Dispose Pattern

		/// <summary>
		/// Runs once; later calls do nothing. The lists are cleared, then the composite is
		/// disposed, which disposes every child view model, subscription, LedSummary and subject
		/// registered with DisposeWith.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					// dispose managed state (managed objects)
					LedBarList.Clear();

					CameraList.Clear();

					SensorBarList.Clear();

					disposables.Dispose();
				}

				// mark as disposed
				disposed = true;
			}
		}

		/// <summary>
		/// Callers must call this to end the MessageBus and strobe subscriptions; only managed
		/// state is released.
		/// </summary>
		public void Dispose()
		{
			// Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
			Dispose(disposing: true);
		}

		#endregion
	}
}
