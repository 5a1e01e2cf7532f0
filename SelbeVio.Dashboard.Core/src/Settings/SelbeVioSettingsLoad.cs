/*
 * Loads a touch device's settings with a Stateless state machine: a Run trigger moves from Start
 * to Initialize, which checks the device's capabilities, records every supported setting in the
 * expected flags and queues a load state for each one not yet marked as processed. Every working
 * state resolves its Success trigger through GetNextState, so the queue filled in Initialize
 * decides which load states run and in what order. Error and Cancel triggers leave any working
 * state for the Error or Cancel state, and a later Success returns the machine towards Start,
 * through Complete when coming from Error. The processed, expected and nextState values are shared
 * with the base action class.
 */
using SchwabenCode.QuickIO;
using SelbeVio.Data;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Resources.Logging;
using SelbeVio.Dashboard.Resources.Services;
using Stateless;
using System;
using System.Threading.Tasks;

namespace SelbeVio.Dashboard.Core.Settings
{
    /// <summary>
    /// Each configured state handles all four triggers, as a permitted move or an ignore, so a
    /// trigger fired at a step where it does not apply moves nothing instead of raising Stateless's
    /// unhandled-trigger error.
    /// </summary>
    public class SelbeVioSettingsLoad : SelbeVioSettingsAction<SelbeVioSettingsLoad.State>
    {
        /// <summary>
        /// Start, Complete, Error and Cancel control the run; Initialize plans it, and each
        /// remaining value is one load step entered only if Initialize queued it.
        /// </summary>
        public enum State
        {
            Start,
            Complete,
            Error,
            Cancel,
            Initialize,
            LoadAuxiliaryPortData,
            LoadCalibrationData,
            LoadCalibrationDataEx,
            LoadPowerModeData,
            LoadRegionsMaskData,
            LoadScreenMaskData,
            LoadStylusData,
            LoadStylusShadowsData,
            LoadTouchTransformData,
            LoadWaterReportData,
            LoadTouchModesData,
            LoadVirtualButtons
        }

        /// <summary>
        /// Passes null for the service, selection and dialog service; the dialog and command-line
        /// calls below use null-conditional access, so they are skipped when the matching service
        /// is null.
        /// </summary>
        public SelbeVioSettingsLoad() : this(null, null, null)
        {
        }

        /// <summary>
        /// Start and Complete go to the base constructor, and every state is configured here before
        /// any trigger can be fired.
        /// </summary>
        public SelbeVioSettingsLoad(SelbeVio.Services.ISelbeVioService service, ISelbeVioSelection sel, ICommonDialogService cd) :
            base(service, sel, cd, State.Start, State.Complete)
        {
            // Run is the only trigger that leaves Start; Success, Error or Cancel arriving here
            // are ignored.
            stateMachine.Configure(State.Start)
                .Ignore(Trigger.Success)
                .Ignore(Trigger.Error)
                .Ignore(Trigger.Cancel)
                .Permit(Trigger.Run, State.Initialize)
                .OnEntryAsync(OnEnterStartAsync)
                .OnExitAsync(OnExitStartAsync);

            // Only Success leaves Complete, returning the machine to Start so Run can begin a new
            // load.
            stateMachine.Configure(State.Complete)
                .Ignore(Trigger.Error)
                .Ignore(Trigger.Cancel)
                .Ignore(Trigger.Run)
                .Permit(Trigger.Success, State.Start)
                .OnEntryAsync(OnEnterCompleteAsync);

            // The entry handler runs only when Error is entered through errorTrigger; a Success
            // fired afterwards moves on to Complete rather than straight to Start.
            stateMachine.Configure(State.Error)
                .Ignore(Trigger.Error)
                .Ignore(Trigger.Cancel)
                .Ignore(Trigger.Run)
                .Permit(Trigger.Success, State.Complete)
                .OnEntryFromAsync(errorTrigger, OnEnterErrorAsync);

            // Unlike Error, Cancel returns directly to Start on Success without passing through
            // Complete.
            stateMachine.Configure(State.Cancel)
                .Ignore(Trigger.Error)
                .Ignore(Trigger.Cancel)
                .Ignore(Trigger.Run)
                .Permit(Trigger.Success, State.Start)
                .OnEntryAsync(OnEnterCancelAsync);

            // The Success target is computed when the trigger fires, so it reflects the nextState
            // entries this state's entry handler added.
            stateMachine.Configure(State.Initialize)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .PermitDynamic(Trigger.Success, () => GetNextState())
                .OnEntryAsync(OnEnterInitializeAsync);

            // Each load state below is configured the same way and differs only in the handler and
            // the arguments it passes.
            stateMachine.Configure(State.LoadAuxiliaryPortData)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .PermitDynamic(Trigger.Success, () => GetNextState())
                .OnEntryAsync(async () => await OnEnterLoadAuxiliaryPortDataAsync(0, 1));

            stateMachine.Configure(State.LoadCalibrationData)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .PermitDynamic(Trigger.Success, () => GetNextState())
                .OnEntryAsync(async () => await OnEnterLoadCalibrationDataAsync(0, 1));

            stateMachine.Configure(State.LoadCalibrationDataEx)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .PermitDynamic(Trigger.Success, () => GetNextState())
                .OnEntryAsync(async () => await OnEnterLoadCalibrationDataExAsync(0, 1));

            stateMachine.Configure(State.LoadPowerModeData)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .PermitDynamic(Trigger.Success, () => GetNextState())
                .OnEntryAsync(async () => await OnEnterLoadPowerModeDataAsync(0, 1));

            stateMachine.Configure(State.LoadRegionsMaskData)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .PermitDynamic(Trigger.Success, () => GetNextState())
                .OnEntryAsync(async () => await OnEnterLoadRegionsMaskDataAsync(0, 1));

            stateMachine.Configure(State.LoadScreenMaskData)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .PermitDynamic(Trigger.Success, () => GetNextState())
                .OnEntryAsync(async () => await OnEnterLoadScreenMaskDataAsync(0, 1));

            stateMachine.Configure(State.LoadStylusData)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .PermitDynamic(Trigger.Success, () => GetNextState())
                .OnEntryAsync(async () => await OnEnterLoadStylusDataAsync(0, 1));

            stateMachine.Configure(State.LoadStylusShadowsData)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .PermitDynamic(Trigger.Success, () => GetNextState())
                .OnEntryAsync(async () => await OnEnterLoadStylusShadowsDataAsync(0, 1));

            stateMachine.Configure(State.LoadTouchTransformData)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .PermitDynamic(Trigger.Success, () => GetNextState())
                .OnEntryAsync(async () => await OnEnterLoadTouchTransformDataAsync(0, 1));

            stateMachine.Configure(State.LoadWaterReportData)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .PermitDynamic(Trigger.Success, () => GetNextState())
                .OnEntryAsync(async () => await OnEnterLoadWaterReportDataAsync(0, 1));

            stateMachine.Configure(State.LoadTouchModesData)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .PermitDynamic(Trigger.Success, () => GetNextState())
                .OnEntryAsync(async () => await OnEnterLoadTouchModesDataAsync(0, 1));

            // This step's handler takes a third argument, 8, which none of the other load handlers
            // receive.
            stateMachine.Configure(State.LoadVirtualButtons)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .PermitDynamic(Trigger.Success, () => GetNextState())
                .OnEntryAsync(async () => await OnEnterLoadVirtualButtonsAsync(0, 1, 8));
        }

        /// <summary>
        /// A step counts as loaded only when all of its bits are set in processed; with processed
        /// holding CalibrationData and StylusData, StylusData gives true and PowerModeData gives
        /// false.
        /// </summary>
        private bool AlreadyLoaded(SelbeVioSettingsStep field)
        {
            return (processed & field) == field;
        }

        private async Task OnEnterInitializeAsync()
        {
            // Visualization is switched off for the whole load, before any load step runs.
            dashboardSettings.ShowVisualization = false;

            // determine what settings can be loaded from the device
            if (device.Supports.AuxiliaryPortData)
            {
                // A supported setting goes into expected even when it is already loaded, so
                // expected covers everything the device supports while nextState holds only what
                // is still missing. The checks below follow the same pattern, and their order is
                // the order in which the load states are queued.
                expected |= SelbeVioSettingsStep.AuxiliaryPortData;
                if (!AlreadyLoaded(SelbeVioSettingsStep.AuxiliaryPortData))
                {
                    nextState.Add(State.LoadAuxiliaryPortData);
                }
            }

            if (device.Supports.CalibrationData)
            {
                expected |= SelbeVioSettingsStep.CalibrationData;
                if (!AlreadyLoaded(SelbeVioSettingsStep.CalibrationData))
                {
                    nextState.Add(State.LoadCalibrationData);
                }
            }

            if (device.Supports.CalibrationDataEx)
            {
                expected |= SelbeVioSettingsStep.CalibrationDataEx;
                if (!AlreadyLoaded(SelbeVioSettingsStep.CalibrationDataEx))
                {
                    nextState.Add(State.LoadCalibrationDataEx);
                }
            }

            if (device.Supports.PowerModeData)
            {
                expected |= SelbeVioSettingsStep.PowerModeData;
                if (!AlreadyLoaded(SelbeVioSettingsStep.PowerModeData))
                {
                    nextState.Add(State.LoadPowerModeData);
                }
            }

            if (device.Supports.RegionsMaskData)
            {
                expected |= SelbeVioSettingsStep.RegionsMaskData;
                if (!AlreadyLoaded(SelbeVioSettingsStep.RegionsMaskData))
                {
                    nextState.Add(State.LoadRegionsMaskData);
                }
            }

            if (device.Supports.ScreenMaskData)
            {
                expected |= SelbeVioSettingsStep.ScreenMaskData;
                if (!AlreadyLoaded(SelbeVioSettingsStep.ScreenMaskData))
                {
                    nextState.Add(State.LoadScreenMaskData);
                }
            }

            if (device.Supports.StylusData)
            {
                expected |= SelbeVioSettingsStep.StylusData;
                if (!AlreadyLoaded(SelbeVioSettingsStep.StylusData))
                {
                    nextState.Add(State.LoadStylusData);
                }
            }

            if (device.Supports.StylusShadowsData)
            {
                expected |= SelbeVioSettingsStep.StylusShadowsData;
                if (!AlreadyLoaded(SelbeVioSettingsStep.StylusShadowsData))
                {
                    nextState.Add(State.LoadStylusShadowsData);
                }
            }

            if (device.Supports.TouchTransformData)
            {
                expected |= SelbeVioSettingsStep.TouchTransformData;
                if (!AlreadyLoaded(SelbeVioSettingsStep.TouchTransformData))
                {
                    nextState.Add(State.LoadTouchTransformData);
                }
            }

            if (device.Supports.WaterReportData)
            {
                expected |= SelbeVioSettingsStep.WaterReportData;
                if (!AlreadyLoaded(SelbeVioSettingsStep.WaterReportData))
                {
                    nextState.Add(State.LoadWaterReportData);
                }
            }

            if (device.Supports.TouchModesData)
            {
                expected |= SelbeVioSettingsStep.TouchModesData;
                if (!AlreadyLoaded(SelbeVioSettingsStep.TouchModesData))
                {
                    nextState.Add(State.LoadTouchModesData);
                }
            }

            // The capability flag is named VirtualButtonData, but the state it queues is
            // LoadVirtualButtons.
            if (device.Supports.VirtualButtonData)
            {
                expected |= SelbeVioSettingsStep.VirtualButtonData;
                if (!AlreadyLoaded(SelbeVioSettingsStep.VirtualButtonData))
                {
                    nextState.Add(State.LoadVirtualButtons);
                }
            }

            // With progress type None no dialog is shown and needsDelay keeps its current value.
            if (progressType != SelbeVioSettingsProgressType.None)
            {
                // show the progress bar while loading
                needsDelay = true;
                // The progress dialog follows progressObservable, uses the localized
                // Config_Loading text, takes its timeout from the progress type and labels its
                // button with the Hide translation.
                commonDialog?.ShowUpdateProgressDialog(
                    progressObservable,
                    LocalizationProviderHelper.GetText("Config_Loading"),
                    GetProgressTimeout(progressType),
                    true,
                    Resources.Translations.Hide);

                // The same observable is also echoed to the command line when a command-line
                // service exists.
                commandlineService?.WriteMessagesToCommandLineFromUpdateProgressObs(progressObservable);
            }

            // Firing Success leaves Initialize for the state GetNextState returns, so nextState
            // must be complete before this call.
            await FireTriggerAsync(Trigger.Success);
        }
    }
}
