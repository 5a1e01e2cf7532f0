/*
 * Resets a device's stored settings to defaults by walking a state machine. Run moves from Start
 * to Initialize, which checks which data kinds the device supports and queues a Reset state for
 * each, then queues either Reboot followed by UninstallAndRescan or a single ResetCallibration.
 * Each Reset state moves to its paired Reload state on Success, while the Reload states and the
 * closing states pick their successor through GetNextState when Success fires. Any work state can
 * go to Error or Cancel. Error then leads to Complete, and Complete and Cancel both lead back to
 * Start on Success.
 */
#nullable enable
namespace SelbeVio.Dashboard.Core.Settings
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;

    using SelbeVio.Dashboard.Core.Helpers;
    using SelbeVio.Events;
    using SelbeVio.Dashboard.Resources.Services;
    using SelbeVio.Services;

    using Translations = SelbeVio.Dashboard.Resources.Translations;

    public class SelbeVioSettingsReset : SelbeVioSettingsAction<SelbeVioSettingsReset.State> 
    {
        /// <summary>
        /// The first four values are the idle and ending states. The rest are work states reached
        /// only after Run, and each of them accepts Error and Cancel.
        /// </summary>
        public enum State
        {
            Start,
            Complete,
            Error,
            Cancel,

            Initialize,
            ResetCalibrationData,
            ReloadCalibrationData,
            ResetCalibrationDataEx,
            ReloadCalibrationDataEx,
            ResetScreenMaskData,
            ReloadScreenMaskData,
            ResetStylusData,
            ReloadStylusData,
            ResetStylusShadowsData,
            ReloadStylusShadowsData,
            ResetWaterReportData,
            ReloadWaterReportData,
            ResetTouchModesData,
            ReloadTouchModesData,
            Reboot,
            ResetCallibration,
            UninstallAndRescan
        }

        public SelbeVioSettingsReset(
            ISelbeVioService service,
            ISelbeVioSelection sel,
            ICommonDialogService cd)
            : base(service, sel, cd, State.Start, State.Complete)
        {
            // Start ignores Success, Error and Cancel, so a stray trigger while idle does nothing;
            // only Run begins a reset.
            stateMachine.Configure(State.Start)
                .Ignore(Trigger.Success)
                .Ignore(Trigger.Error)
                .Ignore(Trigger.Cancel)
                .Permit(Trigger.Run, State.Initialize)
                .OnEntryAsync(OnEnterStartAsync)
                .OnExitAsync(OnExitStartAsync);

            // Complete returns to Start on Success, ready for another Run. Error, Cancel and Run
            // are ignored here, so a late trigger from a finishing step does not move the machine.
            stateMachine.Configure(State.Complete)
                .Ignore(Trigger.Error)
                .Ignore(Trigger.Cancel)
                .Ignore(Trigger.Run)
                .Permit(Trigger.Success, State.Start)
                .OnEntryAsync(OnEnterCompleteAsync);

            // Error is entered through errorTrigger, so its entry handler receives that trigger's
            // arguments. Success from here goes to Complete rather than Start, so a failed reset
            // still ends through the Complete handler.
            stateMachine.Configure(State.Error)
                .Ignore(Trigger.Error)
                .Ignore(Trigger.Cancel)
                .Ignore(Trigger.Run)
                .Permit(Trigger.Success, State.Complete)
                .OnEntryFromAsync(errorTrigger, OnEnterErrorAsync);

            // Cancel, like Complete, goes back to Start on Success and ignores further Error,
            // Cancel and Run triggers.
            stateMachine.Configure(State.Cancel)
                .Ignore(Trigger.Error)
                .Ignore(Trigger.Cancel)
                .Ignore(Trigger.Run)
                .Permit(Trigger.Success, State.Start)
                .OnEntryAsync(OnEnterCancelAsync);

            // Initialize leaves through GetNextState, evaluated when Success fires, so where it
            // goes depends on what its entry handler queued in nextState.
            stateMachine.Configure(State.Initialize)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .PermitDynamic(Trigger.Success, () => GetNextState())
                .OnEntryAsync(async () => await OnEnterInitializeAsync());

            // Each Reset state has a fixed Success transition to its own Reload state and reports
            // step 0 of 2. The Reload state reports step 1 of 2 and then resolves its successor
            // dynamically, so the supported data kinds run as Reset/Reload pairs one after
            // another.
            stateMachine.Configure(State.ResetCalibrationData)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .Permit(Trigger.Success, State.ReloadCalibrationData)
                .OnEntryAsync(async () => await OnEnterResetCalibrationDataAsync(step: 0, totalSteps: 2));

            stateMachine.Configure(State.ReloadCalibrationData)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .PermitDynamic(Trigger.Success, () => GetNextState())
                .OnEntryAsync(async () => await OnEnterLoadCalibrationDataAsync(step: 1, totalSteps: 2));

            stateMachine.Configure(State.ResetCalibrationDataEx)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .Permit(Trigger.Success, State.ReloadCalibrationDataEx)
                .OnEntryAsync(async () => await OnEnterResetCalibrationDataExAsync(step: 0, totalSteps: 2));
            
            stateMachine.Configure(State.ReloadCalibrationDataEx)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .PermitDynamic(Trigger.Success, () => GetNextState())
                .OnEntryAsync(async () => await OnEnterLoadCalibrationDataExAsync(step: 1, totalSteps: 2));

            stateMachine.Configure(State.ResetScreenMaskData)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .Permit(Trigger.Success, State.ReloadScreenMaskData)
                .OnEntryAsync(async () => await OnEnterResetScreenMaskDataAsync(step: 0, totalSteps: 2));
            
            stateMachine.Configure(State.ReloadScreenMaskData)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .PermitDynamic(Trigger.Success, () => GetNextState())
                .OnEntryAsync(async () => await OnEnterLoadScreenMaskDataAsync(step: 1, totalSteps: 2));            

            stateMachine.Configure(State.ResetStylusData)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .Permit(Trigger.Success, State.ReloadStylusData)
                .OnEntryAsync(async () => await OnEnterResetStylusDataAsync(step: 0, totalSteps: 2));
            
            stateMachine.Configure(State.ReloadStylusData)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .PermitDynamic(Trigger.Success, () => GetNextState())
                .OnEntryAsync(async () => await OnEnterLoadStylusDataAsync(step: 1, totalSteps: 2));            

            stateMachine.Configure(State.ResetStylusShadowsData)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .Permit(Trigger.Success, State.ReloadStylusShadowsData)
                .OnEntryAsync(async () => await OnEnterResetStylusShadowsDataAsync(step: 0, totalSteps: 2));
            
            stateMachine.Configure(State.ReloadStylusShadowsData)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .PermitDynamic(Trigger.Success, () => GetNextState())
                .OnEntryAsync(async () => await OnEnterLoadStylusShadowsDataAsync(step: 1, totalSteps: 2));            

            stateMachine.Configure(State.ResetWaterReportData)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .Permit(Trigger.Success, State.ReloadWaterReportData)
                .OnEntryAsync(async () => await OnEnterResetWaterReportDataAsync(step: 0, totalSteps: 2));
            
            stateMachine.Configure(State.ReloadWaterReportData)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .PermitDynamic(Trigger.Success, () => GetNextState())
                .OnEntryAsync(async () => await OnEnterLoadWaterReportDataAsync(step: 1, totalSteps: 2));            

            stateMachine.Configure(State.ResetTouchModesData)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .Permit(Trigger.Success, State.ReloadTouchModesData)
                .OnEntryAsync(async () => await OnEnterResetTouchModesDataAsync(step: 0, totalSteps: 2));
            
            stateMachine.Configure(State.ReloadTouchModesData)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .PermitDynamic(Trigger.Success, () => GetNextState())
                .OnEntryAsync(async () => await OnEnterLoadTouchModesDataAsync(step: 1, totalSteps: 2));            

            // Reboot is queued only when a rescan is needed, and it always continues to
            // UninstallAndRescan. Together the two report as steps 0 and 1 of 2.
            stateMachine.Configure(State.Reboot)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .Permit(Trigger.Success, State.UninstallAndRescan)
                .OnEntryAsync(async () => await OnEnterRebootAsync(step: 0, totalSteps: 2));

            stateMachine.Configure(State.UninstallAndRescan)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .PermitDynamic(Trigger.Success, () => GetNextState())
                .OnEntryAsync(async () => await OnEnterUninstallAndRescanAsync(step: 1, totalSteps: 2));
            
            // ResetCallibration is the single-step alternative queued when no rescan is needed. It
            // is the only state here entered with needsUpdate set.
            stateMachine.Configure(State.ResetCallibration)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .PermitDynamic(Trigger.Success, () => GetNextState())
                .OnEntryAsync(async () => await OnEnterResetCallibrationAsync(step: 0, totalSteps: 1, needsUpdate: true));            
        }

        /// <summary>
        /// Decides the run from the device's capabilities. It ORs one flag per supported data kind
        /// into expected, appends the matching Reset states to nextState, and works out whether the
        /// touch pipes need a rescan. It then opens progress reporting if requested and fires
        /// Success so the machine moves on.
        /// </summary>
        protected async Task OnEnterInitializeAsync()
        {
            // The order of these checks sets the order of the queued states. A device supporting
            // CalibrationData and StylusData, for example, gets ResetCalibrationData queued before
            // ResetStylusData.
            if (device.Supports.CalibrationData)
            {
                expected |= SelbeVioSettingsStep.CalibrationData;
                nextState.Add(State.ResetCalibrationData);
            }

            if (device.Supports.CalibrationDataEx)
            {
                expected |= SelbeVioSettingsStep.CalibrationDataEx;
                nextState.Add(State.ResetCalibrationDataEx);
            }

            if (device.Supports.ScreenMaskData)
            {
                expected |= SelbeVioSettingsStep.ScreenMaskData;
                nextState.Add(State.ResetScreenMaskData);
            }

            if (device.Supports.StylusData)
            {
                expected |= SelbeVioSettingsStep.StylusData;
                nextState.Add(State.ResetStylusData);
            }

            if (device.Supports.StylusShadowsData)
            {
                expected |= SelbeVioSettingsStep.StylusShadowsData;
                nextState.Add(State.ResetStylusShadowsData);
            }

            if (device.Supports.WaterReportData)
            {
                expected |= SelbeVioSettingsStep.WaterReportData;
                nextState.Add(State.ResetWaterReportData);
            }            

            // Only the touch-modes branch can set needsRescan, because it compares the three
            // pipe-enable settings.
            if (device.Supports.TouchModesData)
            {
                expected |= SelbeVioSettingsStep.TouchModesData;
                nextState.Add(State.ResetTouchModesData);

                if (defaultSettings != null)
                {
                    // A rescan is needed when any pipe flag differs from its default. For example,
                    // if the device has MousePipeEnable false and the default is true, needsRescan
                    // becomes true even when the other two pipe flags match.
                    needsRescan = 
                        deviceSettings.WindowsTouchPipeEnable != defaultSettings.WindowsTouchPipeEnable ||
                        deviceSettings.MousePipeEnable != defaultSettings.MousePipeEnable ||
                        deviceSettings.SelbeVioTouchPipeEnable != defaultSettings.SelbeVioTouchPipeEnable;
                }
                else
                {
                    // With no default settings to compare against, a rescan is forced.
                    needsRescan = true;
                }
            }

            // needsRescan is assigned above only when TouchModesData is supported; for other
            // devices, the value it already holds decides this branch.
            if (needsRescan)
            {
                // Looks up the HID device whose path matches this device's path, ignoring case.
                // match is null when no device matches.
                match = selbeVioService.HidDevices.Where(d => d.DevicePath.Equals(device.DevicePath, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                nextState.Add(State.Reboot);
            }
            else
            {
                // Each branch appends exactly one closing state, so nextState is never empty. On a
                // device that supports no data kind, it holds only Reboot or only
                // ResetCallibration.
                nextState.Add(State.ResetCallibration);
            }

            // Progress reporting happens only when a progress type is set. In that case needsDelay
            // is also raised; otherwise needsDelay is left unchanged.
            if (progressType != SelbeVioSettingsProgressType.None)
            {
                needsDelay = true;
                // The dialog's timeout is derived from progressType, and the dialog offers a Hide
                // button. The call is skipped when commonDialog is null.
                commonDialog?.ShowUpdateProgressDialog(progressObservable, LocalizationProviderHelper.GetText(nameof(Translations.Config_Resetting)), SelbeVioSettingsAction<State>.GetProgressTimeout(progressType), showButton: true, buttonText: Translations.Hide);
                // Mirrors the same progress stream to the command line when that service is
                // present.
                commandlineService?.WriteMessagesToCommandLineFromUpdateProgressObs(progressObservable);
            }

            // Firing Success from inside this entry handler takes the dynamic transition out of
            // Initialize to the state GetNextState returns.
            await FireTriggerAsync(Trigger.Success);
        }
    }
}
