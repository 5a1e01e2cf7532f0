/*
 * Drives one settings run at a time on a device. Run stores the device and the settings in fields,
 * fires Run on a queued state machine, and waits on a TaskCompletionSource that OnEnterStartAsync
 * completes with the result built by Complete or Cancel. Each step handler reports progress, sends
 * its request with RequestTimeout and the shared token, copies accepted data into userSettings and
 * deviceSettings, and lets EndStepAsync choose Success, Cancel or Error. Error only records the
 * failure before firing Success; OnEnterCompleteAsync then builds the result and ends the progress
 * stream. Reset steps write defaultSettings, and the rescan step can swap in the device that was
 * selected again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using SelbeVio.Dashboard.Core.Extensions;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Core.Models;
using SelbeVio.Dashboard.Core.Services;
using SelbeVio.Dashboard.Resources;
using SelbeVio.Dashboard.Resources.Logging;
using SelbeVio.Dashboard.Resources.Services;
using SelbeVio.Devices.HidAnalog;
using SelbeVio.Devices.HidUsb;
using SelbeVio.Events;
using SelbeVio.Models;
using SelbeVio.Services;
using Splat;
using Stateless;

namespace SelbeVio.Dashboard.Core.Settings
{
    /// <summary>
    /// Base of the settings runs (load, apply, reset, test): a Stateless state machine that goes
    /// Start → Initialize → the queued steps → Complete → Start, or leaves through Error (then
    /// Complete) or Cancel. Initialize queues the steps the device supports in nextState; every
    /// step ends by firing Success, which takes the next queued state, or Error.
    /// </summary>
    /// <typeparam name="TState">The states of the run.</typeparam>
    public abstract class SelbeVioSettingsAction<TState> : IDisposable
    {
        /// <summary>
        /// The entry handlers of this class fire Success to move on from a step, from Error, from
        /// Complete and from Cancel. Error carries an AcknowledgeState and a message through
        /// errorTrigger, and Cancel is fired by EndStepAsync on a cancelled request.
        /// </summary>
        public enum Trigger
        {
            Run,
            Success,
            Error,
            Cancel
        }

        /// <summary>
        /// Timeout of each device request, in milliseconds.
        /// </summary>
        protected const int RequestTimeout = 2500;

        /// <summary>
        /// Pause before each step while progress is shown, so that each step can be followed.
        /// </summary>
        protected const int StepDelay = 250;

        /// <summary>
        /// Time for the device to come back after a reboot or a rescan, in milliseconds.
        /// </summary>
        protected const int RescanTimeout = 20000;

        protected readonly StateMachine<TState, Trigger> stateMachine;
        /// <summary>
        /// The Error trigger bound to its two arguments; firing it through FireErrorAsync is what
        /// passes the state and the message to the Error entry handler.
        /// </summary>
        protected readonly StateMachine<TState, Trigger>.TriggerWithParameters<AcknowledgeState, string> errorTrigger;

        protected readonly ISelbeVioService selbeVioService;
        protected readonly ISelbeVioSelection selection;
        protected readonly ICommonDialogService commonDialog;
        protected readonly CommandLineService commandlineService;
        protected readonly DashboardSettings dashboardSettings;

        /// <summary>
        /// The device of the current run.
        /// </summary>
        protected ISelbeVioDevice device;

        /// <summary>
        /// The settings the dashboard edits; a load fills them, an apply writes them.
        /// </summary>
        protected SelbeVioSettings userSettings;

        /// <summary>
        /// The monitor's copy of what the device holds; kept up to date with what is read and written.
        /// </summary>
        protected DeviceSettings deviceSettings;

        /// <summary>
        /// The defaults of the device (its media settings or a profile), for reset and test.
        /// </summary>
        protected DeviceSettings defaultSettings;

        /// <summary>
        /// The steps of this run finished so far.
        /// </summary>
        protected SelbeVioSettingsStep processed;

        /// <summary>
        /// The steps the device supports.
        /// </summary>
        protected SelbeVioSettingsStep expected;

        /// <summary>
        /// The states still to run, in order.
        /// </summary>
        protected readonly List<TState> nextState = new List<TState>();

        protected bool needsRescan;
        /// <summary>
        /// When true, BeginStepAsync waits StepDelay after each progress report; it is reset to
        /// false at the start of every run.
        /// </summary>
        protected bool needsDelay;

        /// <summary>
        /// The listed HID device of the current device, found before a reboot so that it can be
        /// selected again after the rescan.
        /// </summary>
        protected SelbeVioDeviceInfo match;

        /// <summary>
        /// None makes BeginStepAsync report nothing and skip the delay; AutoClose makes
        /// GetProgressTimeout return 3000.
        /// </summary>
        protected SelbeVioSettingsProgressType progressType;
        /// <summary>
        /// A new stream is made for each run when Start is left, so a subscriber must take it after
        /// the run has begun. It completes after a success or a cancel and errors with the run's
        /// message after a failure.
        /// </summary>
        protected IObservable<UpdateProgress> progressObservable;

        /// <summary>
        /// A run may start only while the machine is in this state, and reaching it again hands the
        /// result to the waiting Run.
        /// </summary>
        private readonly TState startState;
        /// <summary>
        /// Returned by GetNextState once the queue is empty.
        /// </summary>
        private readonly TState completeState;
        /// <summary>
        /// Being a BehaviorSubject, it lets IsRunning read the current value, and a new subscriber
        /// gets that value at once.
        /// </summary>
        private readonly BehaviorSubject<bool> running = new BehaviorSubject<bool>(false);

        private Subject<UpdateProgress> progressSubject;
        /// <summary>
        /// Completed by OnEnterStartAsync with runResult, or failed by Run when a step throws and
        /// Error cannot be fired.
        /// </summary>
        private TaskCompletionSource<SelbeVioSettingsActionResult> runCompletion;
        /// <summary>
        /// Set by Complete or Cancel and taken, then cleared, when Start is entered, so a result is
        /// handed over once.
        /// </summary>
        private SelbeVioSettingsActionResult runResult;
        private CancellationTokenSource cancellation = new CancellationTokenSource();
        /// <summary>
        /// Stays Success unless Error is entered; Complete uses it to choose between a successful
        /// and a failed result.
        /// </summary>
        private AcknowledgeState errorState;
        private string errorMsg;
        /// <summary>
        /// The length of the queue when the first state is taken, used as the whole run's step
        /// count for the percentage.
        /// </summary>
        private int queuedCount;
        /// <summary>
        /// How many queued states have been taken this run; zero means the first take is still to
        /// come.
        /// </summary>
        private int takenCount;
        private bool disposed;

        protected SelbeVioSettingsAction(ISelbeVioService service, ISelbeVioSelection sel, ICommonDialogService cd, TState start, TState complete)
        {
            selbeVioService = service;
            selection = sel;
            commonDialog = cd;
            startState = start;
            completeState = complete;

            // Without a registered instance, a default one is used, so this field is never null.
            dashboardSettings = Locator.Current.GetService<DashboardSettings>() ?? new DashboardSettings();

            // Progress goes to the console only in a verbose command line run; a normal one
            // writes its own one-line result.
            var commandLine = Locator.Current.GetService<CommandLineSettings>();
            // In any other run commandlineService stays null.
            if (commandLine != null && commandLine.CommandLineMode && commandLine.Verbose)
                commandlineService = Locator.Current.GetService<CommandLineService>();

            // Queued: a trigger fired by a state's entry action runs once that transition is done.
            stateMachine = new StateMachine<TState, Trigger>(start, FiringMode.Queued);
            // Binds the Error trigger's parameters once, so that every failure reaches the handler
            // with its state and message.
            errorTrigger = stateMachine.SetTriggerParameters<AcknowledgeState, string>(Trigger.Error);
        }

        /// <summary>
        /// True from the start of a run until it is back in its start state.
        /// </summary>
        public IObservable<bool> RunningObservable => running.DistinctUntilChanged();

        public bool IsRunning => running.Value;

        /// <summary>
        /// The state the run is in.
        /// </summary>
        public TState CurrentState => stateMachine.State;

        #region Run

        /// <summary>
        /// Passes null defaults, so a reset step reached from this overload fails with
        /// InvalidUsage.
        /// </summary>
        public Task<SelbeVioSettingsActionResult> Run(ISelbeVioDevice device, SelbeVioSettings settings, DeviceSettings deviceSettings, SelbeVioSettingsProgressType progressType)
        {
            return Run(device, settings, deviceSettings, null, progressType);
        }

        /// <summary>
        /// Runs the action on the device and returns what it did once it is back in its start
        /// state. A run asked for while another one is going fails at once.
        /// </summary>
        public async Task<SelbeVioSettingsActionResult> Run(ISelbeVioDevice device, SelbeVioSettings settings, DeviceSettings deviceSettings,
            DeviceSettings defaultSettings = null, SelbeVioSettingsProgressType progressType = SelbeVioSettingsProgressType.Normal)
        {
            // Nothing is stored and the machine is not touched; the caller gets NotConnected at
            // once.
            if (device == null || settings == null)
                return new SelbeVioSettingsActionResult(AcknowledgeState.NotConnected, SelbeVioSettingsStep.None, SelbeVioSettingsStep.None);

            // Both checks are needed: running turns true only when Start is left, and the machine
            // can be outside Start while running is false.
            if (disposed || IsRunning || !stateMachine.IsInState(startState))
                return new SelbeVioSettingsActionResult(AcknowledgeState.InvalidUsage, SelbeVioSettingsStep.None, SelbeVioSettingsStep.None);

            this.device = device;
            this.userSettings = settings;
            this.deviceSettings = deviceSettings;
            this.defaultSettings = defaultSettings;
            this.progressType = progressType;

            // RunContinuationsAsynchronously keeps the caller's code after await from running
            // inline inside TrySetResult, which is called from within a state entry handler.
            var completion = new TaskCompletionSource<SelbeVioSettingsActionResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            runCompletion = completion;

            try
            {
                // The await of completion.Task below is what waits for the result, not this call.
                await stateMachine.FireAsync(Trigger.Run);
            }
            catch (Exception e)
            {
                // A step that throws fails the run like one whose request failed.
                SettingsLog.Error($"{GetType().Name}: {e}");
                // When Error is allowed from the current state, the run ends normally with a
                // failed result. Otherwise the exception is passed to the caller through the
                // returned task.
                if (stateMachine.CanFire(Trigger.Error))
                    await FireErrorAsync(AcknowledgeState.Error, e.Message);
                else
                    completion.TrySetException(e);
            }

            // Completes once OnEnterStartAsync hands over the result, or with the exception set
            // above.
            return await completion.Task;
        }

        /// <summary>
        /// Steps fire through this so that, in queued mode, the trigger is handled after the
        /// current entry action.
        /// </summary>
        protected Task FireTriggerAsync(Trigger trigger)
        {
            return stateMachine.FireAsync(trigger);
        }

        protected Task FireErrorAsync(AcknowledgeState state, string message)
        {
            return stateMachine.FireAsync(errorTrigger, state, message);
        }

        /// <summary>
        /// Takes the next queued state, or the complete state when none is left.
        /// </summary>
        protected TState GetNextState()
        {
            // The count is taken on the first call, after the queue has been filled. With 4 queued
            // states, queuedCount is 4 for the whole run.
            if (takenCount == 0)
                queuedCount = nextState.Count;

            // An empty queue leaves takenCount unchanged, so the step count never goes past
            // queuedCount.
            if (nextState.Count == 0)
                return completeState;

            // States are taken from the front, so they run in the order they were added.
            var next = nextState[0];
            nextState.RemoveAt(0);
            takenCount++;
            return next;
        }

        /// <summary>
        /// The time the progress dialog stays open after the run: 0 keeps it open with a close
        /// button, a positive time closes it after that many milliseconds.
        /// </summary>
        public static int GetProgressTimeout(SelbeVioSettingsProgressType progressType)
        {
            // AutoClose gives 3000 ms; every other type gives 0.
            return progressType == SelbeVioSettingsProgressType.AutoClose ? 3000 : 0;
        }

        #endregion

        #region Start, Complete, Error, Cancel

        /// <summary>
        /// Back in Start, a run is over: its result is handed to Run.
        /// </summary>
        protected Task OnEnterStartAsync()
        {
            // Signals the end of the run before the result is handed over, so IsRunning is already
            // false when the awaiting code resumes.
            running.OnNext(false);

            var result = runResult;
            runResult = null;
            // With no stored result, the pending Run task is left as it is.
            if (result != null)
                runCompletion?.TrySetResult(result);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Leaving Start begins a run: nothing is processed yet and no step is queued.
        /// </summary>
        protected Task OnExitStartAsync()
        {
            // Marks the run as started before the fields it relies on are reset.
            running.OnNext(true);

            // Reset here, when Start is left, so nothing from the previous run carries into the
            // new one.
            processed = SelbeVioSettingsStep.None;
            expected = SelbeVioSettingsStep.None;
            nextState.Clear();
            queuedCount = 0;
            takenCount = 0;
            needsRescan = false;
            needsDelay = false;
            match = null;
            // Success here means no failure yet; OnEnterErrorAsync overwrites it.
            errorState = AcknowledgeState.Success;
            errorMsg = string.Empty;

            // A stream that has been completed or errored cannot report again, so each run gets a
            // new one.
            progressSubject = new Subject<UpdateProgress>();
            progressObservable = progressSubject.AsObservable();

            // A token already cancelled would end every request of the new run at once, so the
            // source is replaced.
            if (cancellation.IsCancellationRequested)
            {
                cancellation.Dispose();
                cancellation = new CancellationTokenSource();
            }

            return Task.CompletedTask;
        }

        protected async Task OnEnterCompleteAsync()
        {
            // errorState is still Success only if Error was not entered during this run.
            if (errorState == AcknowledgeState.Success)
                progressSubject?.OnCompleted();
            else
                progressSubject?.OnError(new Exception(errorMsg));

            // The result is built here and handed over when Start is reached, after the Success
            // fired below.
            runResult = new SelbeVioSettingsActionResult(errorState, processed, expected, errorMsg);
            SettingsLog.Info($"{GetType().Name} on {device?.DevicePath}: {errorState}, processed {processed} of {expected}");
            // Fired from the entry handler; queued mode handles it once this transition is done.
            await FireTriggerAsync(Trigger.Success);
        }

        protected async Task OnEnterErrorAsync(AcknowledgeState state, string message)
        {
            // A failure that still reports success would end the run as successful.
            errorState = state == AcknowledgeState.Success || state == AcknowledgeState.Ok ? AcknowledgeState.Fail : state;
            // A null message becomes empty, so the result and the progress error always carry a
            // string.
            errorMsg = message ?? string.Empty;
            SettingsLog.Error($"{GetType().Name} on {device?.DevicePath} failed ({errorState}): {errorMsg}");
            await FireTriggerAsync(Trigger.Success);
        }

        protected async Task OnEnterCancelAsync()
        {
            // A cancelled run ends its progress normally, not with an error.
            progressSubject?.OnCompleted();

            // Canceled together with the steps finished so far, so the caller can tell how far the
            // run got.
            runResult = new SelbeVioSettingsActionResult(AcknowledgeState.Canceled, processed, expected);
            await FireTriggerAsync(Trigger.Success);
        }

        #endregion

        #region Step helpers

        /// <summary>
        /// Reports the progress of a step: the text of the state and how far the whole run is.
        /// </summary>
        protected async Task BeginStepAsync(string stateName, int step, int totalSteps)
        {
            if (progressType == SelbeVioSettingsProgressType.None)
                return;

            // Counts the steps already taken as done, plus the part of the current one. With
            // takenCount 3, step 1 of 2 and queuedCount 4: done = 2 + 0.5 = 2.5 and the percentage
            // is 62.5. Before the first take, Max keeps done from going negative; totalSteps 0
            // adds nothing.
            var done = Math.Max(takenCount - 1, 0) + (totalSteps > 0 ? (double)step / totalSteps : 0);
            // Shows 0 until the queue size is known, which avoids dividing by zero.
            var percentage = queuedCount > 0 ? 100.0 * done / queuedCount : 0;
            progressSubject?.OnNext(new UpdateProgress(("Config_" + stateName).GetTextOrKey(), percentage));

            if (needsDelay)
                await Task.Delay(StepDelay);
        }

        /// <summary>
        /// Ends a step on the acknowledgement of its request: Success goes on to the next state,
        /// a cancelled request cancels the run, any other failure ends it in Error with the
        /// step's message.
        /// </summary>
        protected async Task EndStepAsync(AcknowledgeState state, string stateName, SelbeVioSettingsStep step)
        {
            // Ok counts as Success. The flag of step is added to processed, and None adds nothing.
            if (state == AcknowledgeState.Success || state == AcknowledgeState.Ok)
            {
                processed |= step;
                await FireTriggerAsync(Trigger.Success);
            }
            else if (state == AcknowledgeState.Canceled)
            {
                // A cancelled request cancels the whole run instead of failing it.
                await FireTriggerAsync(Trigger.Cancel);
            }
            else
            {
                // The device's own state is kept and only the message is replaced by the text for
                // the step.
                await FireErrorAsync(state, GetStepErrorMessage(stateName));
            }
        }

        /// <summary>
        /// The message of a failed step, e.g. Config_LoadCalibrationDataFailed.
        /// </summary>
        protected static string GetStepErrorMessage(string stateName)
        {
            return ("Config_" + stateName + "Failed").GetTextOrKey();
        }


        /// <summary>
        /// All requests of a run share this token, so Dispose ends every request that is pending.
        /// </summary>
        protected CancellationToken Token => cancellation.Token;

        #endregion

        #region Load steps

        protected async Task OnEnterLoadAuxiliaryPortDataAsync(int step, int totalSteps)
        {
            await BeginStepAsync("LoadAuxiliaryPortData", step, totalSteps);
            // Each load step reads with RequestTimeout and Token and copies data only on success,
            // so a failed read leaves both settings as they were. EndStepAsync then gets the raw
            // state.
            var ack = await device.ReadAuxiliaryPortDataAsync(RequestTimeout, Token);
            if (ack.Successful)
            {
                SettingsConverter.AuxiliaryPortDataToSettings(ack.Data, userSettings);
                // Only the port data is stored directly here, so it is guarded against a null
                // deviceSettings.
                if (deviceSettings != null)
                    deviceSettings.PortData = ack.Data;
            }
            await EndStepAsync(ack.State, "LoadAuxiliaryPortData", SelbeVioSettingsStep.AuxiliaryPortData);
        }

        protected async Task OnEnterLoadCalibrationDataAsync(int step, int totalSteps)
        {
            await BeginStepAsync("LoadCalibrationData", step, totalSteps);
            var ack = await device.ReadCalibrationDataAsync(RequestTimeout, Token);
            if (ack.Successful)
            {
                SettingsConverter.CalibrationDataToSettings(ack.Data, userSettings);
                // The monitor's copy gets the same data as the user settings, so both match what
                // the device holds.
                SettingsConverter.CalibrationDataToDeviceSettings(ack.Data, deviceSettings);
            }
            await EndStepAsync(ack.State, "LoadCalibrationData", SelbeVioSettingsStep.CalibrationData);
        }

        protected async Task OnEnterLoadCalibrationDataExAsync(int step, int totalSteps)
        {
            await BeginStepAsync("LoadCalibrationDataEx", step, totalSteps);
            var ack = await device.ReadCalibrationDataExAsync(RequestTimeout, Token);
            if (ack.Successful)
            {
                SettingsConverter.CalibrationDataExToSettings(ack.Data, userSettings);
                SettingsConverter.CalibrationDataExToDeviceSettings(ack.Data, deviceSettings);
            }
            await EndStepAsync(ack.State, "LoadCalibrationDataEx", SelbeVioSettingsStep.CalibrationDataEx);
        }

        protected async Task OnEnterLoadPowerModeDataAsync(int step, int totalSteps)
        {
            await BeginStepAsync("LoadPowerModeData", step, totalSteps);
            var ack = await device.ReadPowerModeDataAsync(RequestTimeout, Token);
            if (ack.Successful)
            {
                SettingsConverter.PowerModeDataToSettings(ack.Data, userSettings);
                SettingsConverter.PowerModeDataToDeviceSettings(ack.Data, deviceSettings);
            }
            await EndStepAsync(ack.State, "LoadPowerModeData", SelbeVioSettingsStep.PowerModeData);
        }

        protected async Task OnEnterLoadRegionsMaskDataAsync(int step, int totalSteps)
        {
            await BeginStepAsync("LoadRegionsMaskData", step, totalSteps);
            var ack = await device.ReadRegionsMaskDataAsync(RequestTimeout, Token);
            if (ack.Successful)
            {
                SettingsConverter.RegionsMaskDataToSettings(ack.Data, userSettings);
                SettingsConverter.RegionsMaskDataToDeviceSettings(ack.Data, deviceSettings);
            }
            await EndStepAsync(ack.State, "LoadRegionsMaskData", SelbeVioSettingsStep.RegionsMaskData);
        }

        protected async Task OnEnterLoadScreenMaskDataAsync(int step, int totalSteps)
        {
            await BeginStepAsync("LoadScreenMaskData", step, totalSteps);
            var ack = await device.ReadScreenMaskDataAsync(RequestTimeout, Token);
            if (ack.Successful)
            {
                SettingsConverter.ScreenMaskDataToSettings(ack.Data, userSettings);
                SettingsConverter.ScreenMaskDataToDeviceSettings(ack.Data, deviceSettings);
            }
            await EndStepAsync(ack.State, "LoadScreenMaskData", SelbeVioSettingsStep.ScreenMaskData);
        }

        protected async Task OnEnterLoadStylusDataAsync(int step, int totalSteps)
        {
            await BeginStepAsync("LoadStylusData", step, totalSteps);
            var ack = await device.ReadStylusDataAsync(RequestTimeout, Token);
            if (ack.Successful)
            {
                SettingsConverter.StylusDataToSettings(ack.Data, userSettings);
                SettingsConverter.StylusDataToDeviceSettings(ack.Data, deviceSettings);
            }
            await EndStepAsync(ack.State, "LoadStylusData", SelbeVioSettingsStep.StylusData);
        }

        protected async Task OnEnterLoadStylusShadowsDataAsync(int step, int totalSteps)
        {
            await BeginStepAsync("LoadStylusShadowsData", step, totalSteps);
            var ack = await device.ReadStylusShadowsDataAsync(RequestTimeout, Token);
            if (ack.Successful)
            {
                SettingsConverter.StylusShadowsDataToSettings(ack.Data, userSettings);
                SettingsConverter.StylusShadowsDataToDeviceSettings(ack.Data, deviceSettings);
            }
            await EndStepAsync(ack.State, "LoadStylusShadowsData", SelbeVioSettingsStep.StylusShadowsData);
        }

        protected async Task OnEnterLoadTouchTransformDataAsync(int step, int totalSteps)
        {
            await BeginStepAsync("LoadTouchTransformData", step, totalSteps);
            var ack = await device.ReadTouchTransformDataAsync(RequestTimeout, Token);
            if (ack.Successful)
            {
                SettingsConverter.TouchTransformDataToSettings(ack.Data, userSettings);
                SettingsConverter.TouchTransformDataToDeviceSettings(ack.Data, deviceSettings);
            }
            await EndStepAsync(ack.State, "LoadTouchTransformData", SelbeVioSettingsStep.TouchTransformData);
        }

        protected async Task OnEnterLoadWaterReportDataAsync(int step, int totalSteps)
        {
            await BeginStepAsync("LoadWaterReportData", step, totalSteps);
            var ack = await device.ReadWaterReportDataAsync(RequestTimeout, Token);
            if (ack.Successful)
            {
                SettingsConverter.WaterReportDataToSettings(ack.Data, userSettings);
                SettingsConverter.WaterReportDataToDeviceSettings(ack.Data, deviceSettings);
            }
            await EndStepAsync(ack.State, "LoadWaterReportData", SelbeVioSettingsStep.WaterReportData);
        }

        protected async Task OnEnterLoadTouchModesDataAsync(int step, int totalSteps)
        {
            await BeginStepAsync("LoadTouchModesData", step, totalSteps);
            var ack = await device.ReadTouchModesDataAsync(RequestTimeout, Token);
            if (ack.Successful)
            {
                SettingsConverter.TouchModesDataToSettings(ack.Data, userSettings);
                SettingsConverter.TouchModesDataToDeviceSettings(ack.Data, deviceSettings);
                // What was just read is what the device holds, so no pipe has been changed.
                userSettings.UsbPipesDirty = false;
            }
            await EndStepAsync(ack.State, "LoadTouchModesData", SelbeVioSettingsStep.TouchModesData);
        }

        /// <summary>
        /// Reads the buttons with Id 0 to count - 1 one by one; the first failure ends the step.
        /// </summary>
        protected async Task OnEnterLoadVirtualButtonsAsync(int step, int totalSteps, int count)
        {
            await BeginStepAsync("LoadVirtualButtons", step, totalSteps);
            var buttons = new List<VirtualButtonData>();
            var state = AcknowledgeState.Success;
            // Ids run from 0 to count - 1, so the list index of a button equals its id.
            for (byte id = 0; id < count; id++)
            {
                var ack = await device.ReadVirtualButtonDataAsync(id, RequestTimeout, Token);
                if (ack.Failed)
                {
                    // The state of the failed read becomes the state of the whole step, and the
                    // later ids are not read.
                    state = ack.State;
                    break;
                }
                buttons.Add(ack.Data);
            }

            // The buttons are applied only when every read succeeded, so a partial list never
            // reaches the settings.
            if (state == AcknowledgeState.Success)
            {
                SettingsConverter.VirtualButtonDataToSettings(buttons, userSettings);
                if (deviceSettings != null)
                    deviceSettings.VirtualButtonDataList = buttons;
            }
            await EndStepAsync(state, "LoadVirtualButtons", SelbeVioSettingsStep.VirtualButtonData);
        }

        #endregion

        #region Save steps

        protected async Task OnEnterSaveAuxiliaryPortDataAsync(int step, int totalSteps)
        {
            await BeginStepAsync("SaveAuxiliaryPortData", step, totalSteps);
            // The data is built once from userSettings. The same object is written and, only on
            // success, copied into deviceSettings, so the copy follows what the device accepted.
            var data = SettingsConverter.SettingsToAuxiliaryPortData(userSettings);
            var ack = await device.WriteAuxiliaryPortDataAsync(data, RequestTimeout, Token);
            // The write's state still goes to EndStepAsync; a failure only skips the update of the
            // copy.
            if (ack.Successful && deviceSettings != null)
                deviceSettings.PortData = data;
            await EndStepAsync(ack.State, "SaveAuxiliaryPortData", SelbeVioSettingsStep.AuxiliaryPortData);
        }

        protected async Task OnEnterSaveCalibrationDataAsync(int step, int totalSteps)
        {
            await BeginStepAsync("SaveCalibrationData", step, totalSteps);
            var data = SettingsConverter.SettingsToCalibrationData(userSettings);
            var ack = await device.WriteCalibrationDataAsync(data, RequestTimeout, Token);
            if (ack.Successful)
                SettingsConverter.CalibrationDataToDeviceSettings(data, deviceSettings);
            await EndStepAsync(ack.State, "SaveCalibrationData", SelbeVioSettingsStep.CalibrationData);
        }

        protected async Task OnEnterSaveCalibrationDataExAsync(int step, int totalSteps)
        {
            await BeginStepAsync("SaveCalibrationDataEx", step, totalSteps);
            var data = SettingsConverter.SettingsToCalibrationDataEx(userSettings);
            var ack = await device.WriteCalibrationDataExAsync(data, RequestTimeout, Token);
            if (ack.Successful)
                SettingsConverter.CalibrationDataExToDeviceSettings(data, deviceSettings);
            await EndStepAsync(ack.State, "SaveCalibrationDataEx", SelbeVioSettingsStep.CalibrationDataEx);
        }

        protected async Task OnEnterSavePowerModeDataAsync(int step, int totalSteps)
        {
            await BeginStepAsync("SavePowerModeData", step, totalSteps);
            var data = SettingsConverter.SettingsToPowerModeData(userSettings);
            var ack = await device.WritePowerModeDataAsync(data, RequestTimeout, Token);
            if (ack.Successful)
                SettingsConverter.PowerModeDataToDeviceSettings(data, deviceSettings);
            await EndStepAsync(ack.State, "SavePowerModeData", SelbeVioSettingsStep.PowerModeData);
        }

        protected async Task OnEnterSaveRegionsMaskDataAsync(int step, int totalSteps)
        {
            await BeginStepAsync("SaveRegionsMaskData", step, totalSteps);
            var data = SettingsConverter.SettingsToRegionsMaskData(userSettings);
            var ack = await device.WriteRegionsMaskDataAsync(data, RequestTimeout, Token);
            if (ack.Successful)
                SettingsConverter.RegionsMaskDataToDeviceSettings(data, deviceSettings);
            await EndStepAsync(ack.State, "SaveRegionsMaskData", SelbeVioSettingsStep.RegionsMaskData);
        }

        protected async Task OnEnterSaveScreenMaskDataAsync(int step, int totalSteps)
        {
            await BeginStepAsync("SaveScreenMaskData", step, totalSteps);
            var data = SettingsConverter.SettingsToScreenMaskData(userSettings);
            var ack = await device.WriteScreenMaskDataAsync(data, RequestTimeout, Token);
            if (ack.Successful)
                SettingsConverter.ScreenMaskDataToDeviceSettings(data, deviceSettings);
            await EndStepAsync(ack.State, "SaveScreenMaskData", SelbeVioSettingsStep.ScreenMaskData);
        }

        protected async Task OnEnterSaveStylusDataAsync(int step, int totalSteps)
        {
            await BeginStepAsync("SaveStylusData", step, totalSteps);
            var data = SettingsConverter.SettingsToStylusData(userSettings);
            var ack = await device.WriteStylusDataAsync(data, RequestTimeout, Token);
            if (ack.Successful)
                SettingsConverter.StylusDataToDeviceSettings(data, deviceSettings);
            await EndStepAsync(ack.State, "SaveStylusData", SelbeVioSettingsStep.StylusData);
        }

        protected async Task OnEnterSaveStylusShadowsDataAsync(int step, int totalSteps)
        {
            await BeginStepAsync("SaveStylusShadowsData", step, totalSteps);
            var data = SettingsConverter.SettingsToStylusShadowsData(userSettings);
            var ack = await device.WriteStylusShadowsDataAsync(data, RequestTimeout, Token);
            if (ack.Successful)
                SettingsConverter.StylusShadowsDataToDeviceSettings(data, deviceSettings);
            await EndStepAsync(ack.State, "SaveStylusShadowsData", SelbeVioSettingsStep.StylusShadowsData);
        }

        protected async Task OnEnterSaveTouchTransformDataAsync(int step, int totalSteps)
        {
            await BeginStepAsync("SaveTouchTransformData", step, totalSteps);
            var data = SettingsConverter.SettingsToTouchTransformData(userSettings);
            var ack = await device.WriteTouchTransformDataAsync(data, RequestTimeout, Token);
            if (ack.Successful)
                SettingsConverter.TouchTransformDataToDeviceSettings(data, deviceSettings);
            await EndStepAsync(ack.State, "SaveTouchTransformData", SelbeVioSettingsStep.TouchTransformData);
        }

        protected async Task OnEnterSaveWaterReportDataAsync(int step, int totalSteps)
        {
            await BeginStepAsync("SaveWaterReportData", step, totalSteps);
            var data = SettingsConverter.SettingsToWaterReportData(userSettings);
            var ack = await device.WriteWaterReportDataAsync(data, RequestTimeout, Token);
            if (ack.Successful)
                SettingsConverter.WaterReportDataToDeviceSettings(data, deviceSettings);
            await EndStepAsync(ack.State, "SaveWaterReportData", SelbeVioSettingsStep.WaterReportData);
        }

        protected async Task OnEnterSaveTouchModesDataAsync(int step, int totalSteps)
        {
            await BeginStepAsync("SaveTouchModesData", step, totalSteps);
            var data = SettingsConverter.SettingsToTouchModesData(userSettings);
            var ack = await device.WriteTouchModesDataAsync(data, RequestTimeout, Token);
            if (ack.Successful)
            {
                SettingsConverter.TouchModesDataToDeviceSettings(data, deviceSettings);
                // Once the pipes are written they match the device, so the dirty flag is cleared.
                // Nothing is cleared on a failed write.
                userSettings.UsbPipesDirty = false;
            }
            await EndStepAsync(ack.State, "SaveTouchModesData", SelbeVioSettingsStep.TouchModesData);
        }

        /// <summary>
        /// Writes the buttons with Id 0 to count - 1 one by one; the first failure ends the step.
        /// </summary>
        protected async Task OnEnterSaveVirtualButtonsAsync(int step, int totalSteps, int count)
        {
            await BeginStepAsync("SaveVirtualButtons", step, totalSteps);
            // Take(count) writes at most count buttons. With 5 converted buttons and a count of 3,
            // only the first three are written.
            var buttons = userSettings.VirtualButtonList.Buttons.ConvertVirtualButtonList();
            var state = AcknowledgeState.Success;
            foreach (var button in buttons.Take(count))
            {
                var ack = await device.WriteVirtualButtonDataAsync(button, RequestTimeout, Token);
                if (ack.Failed)
                {
                    state = ack.State;
                    break;
                }
            }

            // The stored list is updated only when no write failed.
            if (state == AcknowledgeState.Success && deviceSettings != null)
                deviceSettings.VirtualButtonDataList = buttons;
            await EndStepAsync(state, "SaveVirtualButtons", SelbeVioSettingsStep.VirtualButtonData);
        }

        #endregion

        #region Reset steps

        /// <summary>
        /// Writes the default calibration data. The compiler options are the device's own and are
        /// never written.
        /// </summary>
        protected async Task OnEnterResetCalibrationDataAsync(int step, int totalSteps)
        {
            // Each reset passes a writer that turns the default DeviceSettings into the request
            // data; ResetAsync calls it with defaultSettings.
            await ResetAsync("ResetCalibrationData", step, totalSteps, SelbeVioSettingsStep.CalibrationData,
                d => device.WriteCalibrationDataAsync(SettingsConverter.DeviceSettingsToCalibrationData(d), RequestTimeout, Token));
        }

        protected async Task OnEnterResetCalibrationDataExAsync(int step, int totalSteps)
        {
            await ResetAsync("ResetCalibrationDataEx", step, totalSteps, SelbeVioSettingsStep.CalibrationDataEx,
                d => device.WriteCalibrationDataExAsync(SettingsConverter.DeviceSettingsToCalibrationDataEx(d), RequestTimeout, Token));
        }

        protected async Task OnEnterResetScreenMaskDataAsync(int step, int totalSteps)
        {
            await ResetAsync("ResetScreenMaskData", step, totalSteps, SelbeVioSettingsStep.ScreenMaskData,
                d => device.WriteScreenMaskDataAsync(SettingsConverter.DeviceSettingsToScreenMaskData(d), RequestTimeout, Token));
        }

        protected async Task OnEnterResetStylusDataAsync(int step, int totalSteps)
        {
            await ResetAsync("ResetStylusData", step, totalSteps, SelbeVioSettingsStep.StylusData,
                d => device.WriteStylusDataAsync(SettingsConverter.DeviceSettingsToStylusData(d), RequestTimeout, Token));
        }

        protected async Task OnEnterResetStylusShadowsDataAsync(int step, int totalSteps)
        {
            await ResetAsync("ResetStylusShadowsData", step, totalSteps, SelbeVioSettingsStep.StylusShadowsData,
                d => device.WriteStylusShadowsDataAsync(SettingsConverter.DeviceSettingsToStylusShadowsData(d), RequestTimeout, Token));
        }

        protected async Task OnEnterResetWaterReportDataAsync(int step, int totalSteps)
        {
            await ResetAsync("ResetWaterReportData", step, totalSteps, SelbeVioSettingsStep.WaterReportData,
                d => device.WriteWaterReportDataAsync(SettingsConverter.DeviceSettingsToWaterReportData(d), RequestTimeout, Token));
        }

        protected async Task OnEnterResetTouchModesDataAsync(int step, int totalSteps)
        {
            await ResetAsync("ResetTouchModesData", step, totalSteps, SelbeVioSettingsStep.TouchModesData,
                d => device.WriteTouchModesDataAsync(SettingsConverter.DeviceSettingsToTouchModesData(d), RequestTimeout, Token));
        }

        /// <summary>
        /// Writes one group of the default settings. Without defaults the run fails: there is
        /// nothing to reset to. The step's flag is set by the reload that follows.
        /// </summary>
        private async Task ResetAsync(string stateName, int step, int totalSteps, SelbeVioSettingsStep settingsStep, Func<DeviceSettings, Task<AcknowledgeEvent>> write)
        {
            await BeginStepAsync(stateName, step, totalSteps);
            // Error is fired before any write, so the device is not changed.
            if (defaultSettings == null)
            {
                await FireErrorAsync(AcknowledgeState.InvalidUsage, GetStepErrorMessage(stateName));
                return;
            }

            // The field device is read when the lambda runs, so a device selected again by an
            // earlier rescan is the one that gets written.
            var ack = await write(defaultSettings);
            await EndStepAsync(ack.State, stateName, SelbeVioSettingsStep.None);
        }

        #endregion

        #region Reboot, rescan, reset calibration

        protected async Task OnEnterRebootAsync(int step, int totalSteps)
        {
            await BeginStepAsync("Reboot", step, totalSteps);
            var ack = await device.RebootAsync(RequestTimeout, Token);
            // States that IsAccepted allows count as Success. Any other state goes to EndStepAsync
            // unchanged, so a cancelled reboot still cancels the run.
            var state = HidAnalogReboot.IsAccepted(ack.State) ? AcknowledgeState.Success : ack.State;
            await EndStepAsync(state, "Reboot", SelbeVioSettingsStep.None);
        }

        /// <summary>
        /// Uninstalls the device's driver, rescans and selects the device again once it is back,
        /// so that it comes up with the changed USB pipes.
        /// </summary>
        protected async Task OnEnterUninstallAndRescanAsync(int step, int totalSteps)
        {
            await BeginStepAsync("UninstallAndRescan", step, totalSteps);
            // The path found before the reboot is used first, since the current device may already
            // be gone.
            var path = match?.DevicePath ?? device.DevicePath;

            // Only a USB HID device has a driver to reinstall; another one just comes back.
            if (HidUsbDevice.IsHidUsbPath(path))
            {
                // A failed uninstall fails the step before any wait for the device.
                var result = await selbeVioService.UninstallAndRescanAsync(path, false);
                if (!result.Successful)
                {
                    await FireErrorAsync(AcknowledgeState.Fail, GetStepErrorMessage("UninstallAndRescan"));
                    return;
                }
            }

            // Tries every 500 ms for up to RescanTimeout (20000 ms); false after the timeout or on
            // cancellation becomes DeviceDisconnected.
            if (!await DeviceRescan.SelectWhenBackAsync(selection, path, RescanTimeout, Token))
            {
                await FireErrorAsync(AcknowledgeState.DeviceDisconnected, GetStepErrorMessage("UninstallAndRescan"));
                return;
            }

            // The later steps talk to the device that was selected again; if none is current, the
            // old object is kept.
            device = selection.CurrentDevice ?? device;
            await EndStepAsync(AcknowledgeState.Success, "UninstallAndRescan", SelbeVioSettingsStep.None);
        }

        /// <summary>
        /// Has the device calibrate again so that the settings written take effect.
        /// </summary>
        protected async Task OnEnterResetCallibrationAsync(int step, int totalSteps, bool needsUpdate)
        {
            await BeginStepAsync("ResetCallibration", step, totalSteps);
            var state = AcknowledgeState.Success;
            // Without needsUpdate, or on a device without calibration data, the step succeeds
            // without sending anything.
            if (needsUpdate && device.Supports.CalibrationData)
            {
                var ack = await device.ResetCalibrationAsync(RequestTimeout, Token);
                state = ack.State;
            }
            await EndStepAsync(state, "ResetCallibration", SelbeVioSettingsStep.None);
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Cancels the shared token so that pending requests end, and sets disposed so that Run
        /// refuses any later run.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // A run still going ends through its cancelled requests.
                    cancellation.Cancel();
                }

                // Set even when disposing is false; a second call does nothing.
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
