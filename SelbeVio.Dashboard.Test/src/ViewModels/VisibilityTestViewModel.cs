/*
 * Runs one LED visibility test for the dashboard and reports it through Status, Message,
 * VisiblityInfo and the Complete stream. StartCommand sets Status to Running and awaits Process.
 * Process waits on a pool thread for a device configuration, builds a camera-by-LED grid of value
 * view models, classifies each value and publishes the result as VisiblityInfo. The command then
 * compares the failed LED count with the allowed warnings. Status drives which commands can run,
 * and AbortCommand cancels the token source that the running Process reads. Disposing the object
 * disposes the subject and the commands together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using ReactiveUI;
using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Diagnostics.ViewModels;
using SelbeVio.Dashboard.Resources.Services;
using SelbeVio.Models;
using Splat;
using Strings = SelbeVio.Dashboard.Resources.Translations;

namespace SelbeVio.Dashboard.Test.ViewModels
{
	/// <summary>
	/// Implements ITestable through Complete, which receives true or false when a run passes, fails
	/// or is aborted.
	/// </summary>
	public class VisibilityTestViewModel : ReactiveObject, ITestable, IDisposable
	{
		#region Properties

		public int Id { get; private set; }

		public string Name { get; private set; }

		public Brush badColorBrush { get; private set; }
		/// <summary>
		/// Checked by default.
		/// </summary>
		private bool isChecked = true;

		public Brush neutralColorBrush { get; private set; }

		public Brush goodColorBrush { get; private set; }

		public bool IsChecked
		{
			get { return isChecked; }
			set { this.RaiseAndSetIfChanged(ref isChecked, value); }
		}

		private TestStatus status;

		public TestStatus Status
		{
			get { return status; }
			private set { this.RaiseAndSetIfChanged(ref status, value); }
		}

		/// <summary>
		/// Starts as the localized Waiting text, the same text ResetCommand restores.
		/// </summary>
		private string message = LocalizationProviderHelper.GetText(nameof(Strings.Waiting));

		public string Message
		{
			get { return message; }
			private set { this.RaiseAndSetIfChanged(ref message, value); }
		}

		/// <summary>
		/// Pushed to by StartCommand and AbortCommand, and disposed with the commands.
		/// </summary>
		private Subject<bool> completeObs;

		/// <summary>
		/// Replaced at the start of each run; Process takes its token and AbortCommand cancels it.
		/// </summary>
		private CancellationTokenSource processCancellation;

		/// <summary>
		/// Stays null until a run finishes; Process assigns it from its pool-thread task and
		/// ResetCommand disposes and clears it.
		/// </summary>
		private VisibilityInfoViewModel visiblityInfo = null;

		public VisibilityInfoViewModel VisiblityInfo
		{
			get { return visiblityInfo; }
			private set { this.RaiseAndSetIfChanged(ref visiblityInfo, value); }
		}

		/// <summary>
		/// Starts as sky blue; nothing in this class assigns it afterwards.
		/// </summary>
		private Brush statusBackgroundBrush = Brushes.SkyBlue;

		public Brush StatusBackgroundBrush
		{
			get { return statusBackgroundBrush; }
			set { this.RaiseAndSetIfChanged(ref statusBackgroundBrush, value); }
		}

		#endregion

		#region Commands

		public ReactiveCommand<bool, Unit> ResetCommand { get; private set; }

		public ReactiveCommand<bool,Unit> StartCommand { get; private set; }

		public ReactiveCommand<bool,Unit> PauseResumeCommand { get; private set; }

		public ReactiveCommand<bool,Unit> AbortCommand { get; private set; }

		#endregion

		#region ITestable implementation

		public IObservable<bool> Complete { get { return completeObs; } }

		#endregion

        #region Constructor & Destructor

        private readonly CompositeDisposable disposables = new CompositeDisposable();

        /// <summary>
        /// Passes nulls so the main constructor resolves every dependency from the Splat locator.
        /// </summary>
        [Obsolete("Only use for design mode support")]
        public VisibilityTestViewModel() : this(null, null, null)
		{ }

		/// <summary>
		/// Each null argument is resolved through Locator.Current. Settings must resolve, because
		/// the brushes are read from it straight away.
		/// </summary>
		public VisibilityTestViewModel(IReactiveDeviceMonitor monitor, DashboardSettings settings, ICommonDialogService cmnDlg)
		{
			// Resolve parameters
			monitor = monitor ?? Locator.Current.GetService<IReactiveDeviceMonitor>();
			settings = settings ?? Locator.Current.GetService<DashboardSettings>();
			cmnDlg = cmnDlg ?? Locator.Current.GetService<ICommonDialogService>();

			// Initialization Code
			goodColorBrush = settings.GoodLEDColorBrush;
			neutralColorBrush = settings.NeutralLEDColorBrush;
			badColorBrush = settings.BadLEDColorBrush;
			Id = 3;
			Name = LocalizationProviderHelper.GetText(nameof(Strings.VisibilityTest));
			completeObs = new Subject<bool>().DisposeWith(disposables);

            // Enables Reset and Start only when no run is active, so a second Start cannot overlap
            // a running one. Can-execute changes are delivered on the UI scheduler.
            var readyObs = this
				.WhenAnyValue(vm => vm.Status, s => s == TestStatus.Idle || s == TestStatus.Passed || s == TestStatus.Failed)
				.ObserveOn(RxApp.MainThreadScheduler);

			var isPauseResumeAvailableObs = this
				.WhenAnyValue(vm => vm.Status, s => s == TestStatus.Running || s == TestStatus.Paused)
				.ObserveOn(RxApp.MainThreadScheduler);

			var isAbortAvailableObs = this
				.WhenAnyValue(vm => vm.Status, s => s == TestStatus.Running)
				.ObserveOn(RxApp.MainThreadScheduler);

			// Reset Command
			ResetCommand = ReactiveCommand.Create<bool, Unit>(args =>
			{
				// Returns to Idle and disposes the previous result before dropping it, so nothing
				// from the last run stays alive.
				Status = TestStatus.Idle;

				Message = LocalizationProviderHelper.GetText(nameof(Strings.Waiting));

				VisiblityInfo?.Dispose();

				VisiblityInfo = null;

				return Unit.Default;
			}, readyObs).DisposeWith(disposables);

			// Start Command
			StartCommand = ReactiveCommand.CreateFromTask<bool, Unit>(async args =>
			{
				// Setting Running first disables Start and Reset and enables Abort before any work
				// begins.
				Status = TestStatus.Running;

				// The local copy lets the check after the await test this run's source, even if
				// the field has changed since.
				var cancellation = new CancellationTokenSource();
				processCancellation = cancellation;

				bool success;
				try
				{
					// An abort surfaces here as OperationCanceledException from Task.Delay or
					// ThrowIfCancellationRequested. AbortCommand has already set Failed and
					// emitted false, so this path returns without touching Status again.
					success = await Process(monitor);
				}
				catch (OperationCanceledException)
				{
					return Unit.Default;
				}

				// Covers a cancel that comes after Process has passed its last cancellation check,
				// so Complete is not signalled a second time.
				if (cancellation.IsCancellationRequested)
					return Unit.Default;

				if(success)
				{
					Status = TestStatus.Passed;

					Message = LocalizationProviderHelper.GetText(nameof(Strings.Passed));

					completeObs.OnNext(true);
				}
				else
				{
					// ReSharper disable once PossibleNullReferenceException
					int totalFailure = VisiblityInfo.FailedLeds.Count;

					// Failures up to the allowance still pass. With AllowedWarnings 2, two failed
					// LEDs give Passed, while three give Failed with the message formatted with 3.
					int allowedWarnings = settings.Test.AllowedWarnings;

					if (totalFailure > allowedWarnings)
					{
						Status = TestStatus.Failed;

						Message = LocalizationProviderHelper.GetFormattedText(nameof(Strings.WarningNLeds), totalFailure);

						completeObs.OnNext(false);
					}
					else
					{
						Status = TestStatus.Passed;

						Message = LocalizationProviderHelper.GetText(nameof(Strings.Passed));

						completeObs.OnNext(true);
					}
				}

				return Unit.Default;
			}, readyObs).DisposeWith(disposables); ;

			// Pause-Resume Command
			PauseResumeCommand = ReactiveCommand.Create<bool, Unit>(args =>
			{
				return Unit.Default;
			}, isPauseResumeAvailableObs).DisposeWith(disposables);

			// Abort Command
			AbortCommand = ReactiveCommand.Create<bool, Unit>(args =>
			{
				// Setting Failed re-enables Start and Reset. Cancelling stops the pending Process,
				// and Complete then receives false.
				Status = TestStatus.Failed;

				processCancellation?.Cancel();

				Message = LocalizationProviderHelper.GetText(nameof(Strings.TestCancelled));

				completeObs.OnNext(false);

				return Unit.Default;
			}, isPauseResumeAvailableObs).DisposeWith(disposables); ;
		}

		private Task<bool> Process(IReactiveDeviceMonitor monitor)
		{
			// The token is captured when Process is called. Without a source it falls back to
			// CancellationToken.None, which cannot be cancelled.
			var token = processCancellation?.Token ?? CancellationToken.None;

            return Task.Run(async () =>
			{
				// Check test conditions
				{
					// Polls every 100 ms with no timeout, so the task stays pending until a device
					// configuration appears or the test is aborted.
					while (monitor?.DeviceConfiguration == null)
						await Task.Delay(100, token);

					// Read again after the wait, so the configuration used is the one that ended
					// the polling.
					var devConfig = monitor?.DeviceConfiguration;

					// The media configuration is read once, after the wait. If it is still null
					// here, this run has no limits and no visibility mode.
					var mediaConfig = monitor?.MediaConfiguration;

					var visibilityInfo = new VisibilityInfoViewModel();

					// One LedInfoViewModel for each LED index from 0 to TotalLeds - 1.
					var ledInfoList = Enumerable.Range(0, devConfig.TotalLeds)
						.Select(ledId => new LedInfoViewModel(ledId))
						.ToList();

					var ledBarInfoList = devConfig.LedBarList
						.Select(ledBar => new LedBarInfoViewModel(ledBar.Id, ledBar.Start, ledBar.Count))
						.ToList();

                    var cameraInfoList = Enumerable.Range(0, devConfig.TotalCameras)
						.Select(cameraId => new CameraInfoViewModel(cameraId))
						.ToList();

					var sensorBarInfoList = devConfig.SensorBarList
						.Select(sensorBar => new SensorBarInfoViewModel(sensorBar.Id, sensorBar.TotalSensors))
						.ToList();

                    // A grid indexed as valuesCameraList[cameraId][ledId], with one
                    // ValueInfoViewModel per camera and LED pair.
                    var valuesCameraList = Enumerable.Range(0, devConfig.TotalCameras)
						.Select(cameraId =>
						{
							return new List<ValueInfoViewModel>(Enumerable.Range(0, devConfig.TotalLeds)
								.Select(ledId => new ValueInfoViewModel(cameraId, ledId))
								.ToList());
						}).ToList();

					// The same instances, transposed to valuesLedList[ledId][cameraId]. Filling an
					// entry through one list fills it in both. With 2 cameras and 3 LEDs there are
					// 6 objects, held as 2 lists of 3 and 3 lists of 2.
					var valuesLedList = Enumerable.Range(0, devConfig.TotalLeds)
						.Select(ledId =>
						{
							return new List<ValueInfoViewModel>(valuesCameraList.Select(valueInfoList => valueInfoList[ledId]));
						}).ToList();

					// Fill the values individually
					foreach (var camera in devConfig.CameraList)
					{
						// Get Camera minimum and maximum Led setup
						var camConfig = mediaConfig?.GetCameraById(camera.Id);
						// Null when there is no media configuration or no entry for this camera;
						// then every LED below gets limits 0 and 0.
						var setupLeds = camConfig?.Leds;

						// Get Camera LEDs that belong to a LedBar
						var groupLeds = devConfig.LedBarList
							.SelectMany(ledBar => camera.Leds.Where(led => ledBar.ContainsLed(led.Id)).ToList())
							.ToList();

						// Validate all values and visibility
						foreach (var led in groupLeds)
						{
							// True when any camera of any sensor bar reports this LED visible, and
							// the loops stop at the first hit. A camera with an empty Leds list
							// counts as not visible, and a non-empty list is indexed by LED id. An
							// LED listed in two LED bars is processed once per bar and gets the
							// same result each time.
							var groupVisibility = false;
							foreach (var sensorBar in devConfig.SensorBarList)
							{
								foreach (var cameraSensorBar in sensorBar.Cameras)
								{
									groupVisibility |= cameraSensorBar.Leds.Count > 0 ? cameraSensorBar.Leds[led.Id].Visibility : false;
									if (groupVisibility) break;
								}
								if (groupVisibility) break;
							}

							// Same object as valuesLedList[led.Id][camera.Id].
							var valueInfo = valuesCameraList[camera.Id][led.Id];
							valueInfo.Value = led.Value;
							valueInfo.Visibility = led.Visibility;
							valueInfo.GroupVisibility = groupVisibility;

							var setupLed = setupLeds?.Find(l => l.Id == led.Id);
							if (setupLed != null)
							{
								valueInfo.Minimum = setupLed.Min;
								valueInfo.Maximum = setupLed.Max;
							}
							else
							{
								valueInfo.Minimum = 0;
								valueInfo.Maximum = 0;
							}

							// In Individual mode, or without a media configuration, the status
							// comes only from the visibility flags. A raw value of 32767 is
							// classed as InvalidValue before any flag is checked.
							if (mediaConfig?.VisibilityUsage == VisibilityUsage.Individual || mediaConfig?.VisibilityUsage == null)
							{
								if (valueInfo.Value == 32767)
									valueInfo.Status = LedVisibilityStatus.InvalidValue;
								else if (!valueInfo.GroupVisibility)
									valueInfo.Status = LedVisibilityStatus.GroupInvisibleValue;
								else if (!valueInfo.Visibility)
									valueInfo.Status = LedVisibilityStatus.InvisibleValue;
								else
									valueInfo.Status = LedVisibilityStatus.VisibleValue;
							}
							else if (mediaConfig?.HasLimitFile != true)
							{
								// Any other mode without a limit file leaves the value
								// unvalidated.
								valueInfo.Status = LedVisibilityStatus.NonValidatedValue;
							}
							else
							{
								// With limits, the order of the checks decides the status. For Min
								// 100 and Max 200, a value of 250 is GreatherValue even if the
								// device marks it invisible. A value of 150 with device visibility
								// false is InvisibleOverLimitsValue.
								if (setupLeds == null || setupLed == null)
									valueInfo.Status = LedVisibilityStatus.UninitializedValue;
								else
								{
									if (valueInfo.Value == 32767)
										valueInfo.Status = LedVisibilityStatus.InvalidValue;
									else if (!setupLed.Visibility)
										valueInfo.Status = LedVisibilityStatus.InvisibleValue;
									else if (valueInfo.Value < valueInfo.Minimum)
										valueInfo.Status = LedVisibilityStatus.LessValue;
									else if (valueInfo.Value > valueInfo.Maximum)
										valueInfo.Status = LedVisibilityStatus.GreatherValue;
									else if (setupLed.Visibility && !valueInfo.Visibility)
										valueInfo.Status = LedVisibilityStatus.InvisibleOverLimitsValue;
									else
										valueInfo.Status = LedVisibilityStatus.VisibleOverLimitsValue;
								}
							}


							// Maps each status to a StatusType, a brush and a short text for
							// display.
							switch (valueInfo.Status)
							{
								case LedVisibilityStatus.VisibleValue:
								case LedVisibilityStatus.VisibleOverLimitsValue:

									valueInfo.StatusType = StatusType.Good;
									valueInfo.StatusBackgroundBrush = goodColorBrush;
									valueInfo.ErrorMessage = "OK";
									break;

								case LedVisibilityStatus.InvalidValue:
								case LedVisibilityStatus.InvisibleValue:

									valueInfo.StatusType = StatusType.Neutral;
									valueInfo.StatusBackgroundBrush = neutralColorBrush;
									valueInfo.ErrorMessage = "--";
									break;

								case LedVisibilityStatus.UninitializedValue:
								case LedVisibilityStatus.NonValidatedValue:
								case LedVisibilityStatus.IgnoredValue:

									valueInfo.StatusType = StatusType.Bad;
									valueInfo.StatusBackgroundBrush = badColorBrush;
									valueInfo.ErrorMessage = "??";
									break;

								case LedVisibilityStatus.InvisibleOverLimitsValue:

									valueInfo.StatusType = StatusType.Bad;
									valueInfo.StatusBackgroundBrush = badColorBrush;
									valueInfo.ErrorMessage = "NV";
									break;

								case LedVisibilityStatus.GroupInvisibleValue:
								case LedVisibilityStatus.LessValue:
								case LedVisibilityStatus.GreatherValue:

									valueInfo.StatusType = StatusType.Bad;
									valueInfo.StatusBackgroundBrush = badColorBrush;

									// Signed deviation from the limit that was crossed. For Max
									// 200 and value 250 it shows 25.0%; for Min 100 and value 80
									// it shows -20.0%. A group-invisible value inside its limits
									// shows 0.0%.
									var percent = 0.0;
									if (valueInfo.Value > valueInfo.Maximum)
										percent = (double)(valueInfo.Value - valueInfo.Maximum) / valueInfo.Maximum * 100.0;
									else if (valueInfo.Value < valueInfo.Minimum)
										percent = (double)(valueInfo.Value - valueInfo.Minimum) / valueInfo.Minimum * 100.0;

									valueInfo.ErrorMessage = $"{percent:N1}%";
									break;

								default:
									// Any other status faults the task, and the exception leaves
									// StartCommand's task with Status still Running.
									throw new ArgumentOutOfRangeException("status");
							}
						}
					}

					// Attaches each LED's values, one per camera, in camera order.
					foreach (var ledInfo in ledInfoList)
					{
						ledInfo.Values.AddRange(valuesLedList[ledInfo.LedId]);
					}

					foreach (var cameraInfo in cameraInfoList)
					{
						cameraInfo.Values.AddRange(valuesCameraList[cameraInfo.CameraId]);
					}

					// LED bars and sensor bars are filled by membership tests against the
					// already-filled LED and camera view models.
					foreach (var ledBarInfo in ledBarInfoList)
					{
						ledBarInfo.Leds.AddRange(ledInfoList.Where(led => ledBarInfo.ContainsLed(led.LedId)));
					}

					foreach (var sensorBarInfo in sensorBarInfoList)
					{
						sensorBarInfo.Cameras.AddRange(cameraInfoList.Where(camera => sensorBarInfo.ContainsCamera(camera.CameraId)));
					}

					visibilityInfo.Leds.AddRange(ledInfoList);
					visibilityInfo.LedBars.AddRange(ledBarInfoList);
					visibilityInfo.Cameras.AddRange(cameraInfoList);
					visibilityInfo.SensorBars.AddRange(sensorBarInfoList);

					// Clears only the local lists; their view models have already been added to
					// the visibilityInfo collections.
					ledInfoList.Clear();
					ledBarInfoList.Clear();
					cameraInfoList.Clear();
					sensorBarInfoList.Clear();
					valuesLedList.Clear();
					valuesCameraList.Clear();

					// Checked before publishing, so an aborted run never replaces VisiblityInfo.
					token.ThrowIfCancellationRequested();

					// Assigned from the pool thread, so the property change is raised off the UI
					// thread.
					VisiblityInfo = visibilityInfo;

					// The run passes here only when no LED failed; StartCommand then applies the
					// warning allowance.
					return VisiblityInfo.FailedLeds.Count == 0;
				}
			});
		}


        /// <summary>
        /// The disposed flag makes repeat calls do nothing. The finalizer path skips the managed
        /// disposables.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    disposables.Dispose();
                }

                disposed = true;
            }

        }

        private bool disposed = false;

        ~VisibilityTestViewModel()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
