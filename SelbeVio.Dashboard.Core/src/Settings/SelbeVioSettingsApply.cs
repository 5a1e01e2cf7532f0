using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Core.Services;
using SelbeVio.Dashboard.Resources;
using SelbeVio.Dashboard.Resources.Services;
using SelbeVio.Devices.HidAnalog;
using SelbeVio.Devices.HidUsb;
using SelbeVio.Events;
using SelbeVio.Services;
using SchwabenCode.QuickIO;
using Stateless;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using SelbeVio.Dashboard.Resources.Helpers;

namespace SelbeVio.Dashboard.Core.Settings
{
    /// <summary>
    /// Applies the pending settings as a chain of Stateless states. Initialize queues the save
    /// steps into nextState, and each step's Success trigger moves on to the next queued state.
    /// </summary>
    public class SelbeVioSettingsApply : SelbeVioSettingsAction<SelbeVioSettingsApply.State>
    {
        public enum State
        {
            Start,
            Complete,
            Error,
            Cancel,
            Initialize,
            SaveAuxiliaryPortData,
            SaveCalibrationData,
            SaveCalibrationDataEx,
            SavePowerModeData,
            SaveRegionsMaskData,
            SaveScreenMaskData,
            SaveStylusData,
            SaveStylusShadowsData,
            SaveTouchTransformData,
            SaveWaterReportData,
            SaveTouchModesData,
            SaveVirtualButtons,
            Reboot,
            ResetCallibration,
            UninstallAndRescan
        }


        /// <summary>
        /// The dialog service is null here, so the USB pipe prompt and the progress dialog are both
        /// skipped.
        /// </summary>
        public SelbeVioSettingsApply() : this(null, null, null)
        {
        }

        /// <summary>
        /// All save states share the same pattern: Error and Cancel leave the chain, and Success
        /// takes the next queued state.
        /// </summary>
        public SelbeVioSettingsApply(ISelbeVioService service, ISelbeVioSelection sel, ICommonDialogService cd) : base(service, sel, cd, State.Start, State.Complete)
        {
            // Configure the state machine metadata etc
            stateMachine.Configure(State.Start)
                .Ignore(Trigger.Success)
                .Ignore(Trigger.Error)
                .Ignore(Trigger.Cancel)
                .Permit(Trigger.Run, State.Initialize) // .Run for external triggers only - .Success passed on from elsewhere
                .OnEntryAsync(OnEnterStartAsync)
                .OnExitAsync(OnExitStartAsync);
            // Latch - can only exit with a full reset
            stateMachine.Configure(State.Complete)
                .Ignore(Trigger.Error)
                .Ignore(Trigger.Cancel)
                .Ignore(Trigger.Run)
                .Permit(Trigger.Success, State.Start)
                .OnEntryAsync(OnEnterCompleteAsync);
            // Error moves on to Complete on Success, while Cancel goes back to Start. The entry
            // handler runs only when Error is entered through errorTrigger, which carries the
            // parameter.
            stateMachine.Configure(State.Error)
                .Ignore(Trigger.Error)
                .Ignore(Trigger.Cancel)
                .Ignore(Trigger.Run)
                .Permit(Trigger.Success, State.Complete)
                .OnEntryFromAsync(errorTrigger, OnEnterErrorAsync);
            stateMachine.Configure(State.Cancel)
                .Ignore(Trigger.Error)
                .Ignore(Trigger.Cancel)
                .Ignore(Trigger.Run)
                .Permit(Trigger.Success, State.Start)
                .OnEntryAsync(OnEnterCancelAsync);

            // Configure the situation for Initialize + all the options defined as s separate stages
            stateMachine.Configure(State.Initialize)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .PermitDynamic(Trigger.Success, () => GetNextState()) // Get the next state as defined in 'State.Initialize.OnEntryAsync' which has been added to 'nextState' collection
                .OnEntryAsync(OnEnterInitializeAsync);

            stateMachine.Configure(State.SaveAuxiliaryPortData)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .PermitDynamic(Trigger.Success, () => GetNextState()) // Get the next state from the 'nextState' collection
                .OnEntryAsync(async () => { await OnEnterSaveAuxiliaryPortDataAsync(0, 1); });

            stateMachine.Configure(State.SaveCalibrationData)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .PermitDynamic(Trigger.Success, () => GetNextState()) // Get the next state from the 'nextState' collection
                .OnEntryAsync(async () => { await OnEnterSaveCalibrationDataAsync(0, 1); });

            stateMachine.Configure(State.SaveCalibrationDataEx)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .PermitDynamic(Trigger.Success, () => GetNextState()) // Get the next state from the 'nextState' collection
                .OnEntryAsync(async () => { await OnEnterSaveCalibrationDataExAsync(0, 1); });

            stateMachine.Configure(State.SavePowerModeData)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .PermitDynamic(Trigger.Success, () => GetNextState()) // Get the next state from the 'nextState' collection
                .OnEntryAsync(async () => { await OnEnterSavePowerModeDataAsync(0, 1); });

            stateMachine.Configure(State.SaveRegionsMaskData)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .PermitDynamic(Trigger.Success, () => GetNextState()) // Get the next state from the 'nextState' collection
                .OnEntryAsync(async () => { await OnEnterSaveRegionsMaskDataAsync(0, 1); });

            stateMachine.Configure(State.SaveScreenMaskData)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .PermitDynamic(Trigger.Success, () => GetNextState()) // Get the next state from the 'nextState' collection
                .OnEntryAsync(async () => { await OnEnterSaveScreenMaskDataAsync(0, 1); });

            stateMachine.Configure(State.SaveStylusData)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .PermitDynamic(Trigger.Success, () => GetNextState()) // Get the next state from the 'nextState' collection
                .OnEntryAsync(async () => { await OnEnterSaveStylusDataAsync(0, 1); });

            stateMachine.Configure(State.SaveStylusShadowsData)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .PermitDynamic(Trigger.Success, () => GetNextState()) // Get the next state from the 'nextState' collection
                .OnEntryAsync(async () => { await OnEnterSaveStylusShadowsDataAsync(0, 1); });

            stateMachine.Configure(State.SaveTouchTransformData)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .PermitDynamic(Trigger.Success, () => GetNextState()) // Get the next state from the 'nextState' collection
                .OnEntryAsync(async () => { await OnEnterSaveTouchTransformDataAsync(0, 1); });

            stateMachine.Configure(State.SaveWaterReportData)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .PermitDynamic(Trigger.Success, () => GetNextState()) // Get the next state from the 'nextState' collection
                .OnEntryAsync(async () => { await OnEnterSaveWaterReportDataAsync(0, 1); });

            stateMachine.Configure(State.SaveTouchModesData)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .PermitDynamic(Trigger.Success, () => GetNextState()) // Get the next state from the 'nextState' collection
                .OnEntryAsync(async() => { await OnEnterSaveTouchModesDataAsync(0, 1); });

            stateMachine.Configure(State.SaveVirtualButtons)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .PermitDynamic(Trigger.Success, () => GetNextState()) // Get the next state from the 'nextState' collection
                .OnEntryAsync(async () => { await OnEnterSaveVirtualButtonsAsync(0, 1, 8); });

            // Configure the reset callibration settings
            stateMachine.Configure(State.ResetCallibration)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .PermitDynamic(Trigger.Success, () => GetNextState()) // Get the next state from the 'nextState' collection
                .OnEntryAsync(async () => { await OnEnterResetCallibrationAsync(0, 1, true); });


            // Success here is fixed to UninstallAndRescan rather than read from nextState. That is
            // why UninstallAndRescan is never queued by Initialize.
            stateMachine.Configure(State.Reboot)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .Permit(Trigger.Success, State.UninstallAndRescan)
                .OnEntryAsync(async () => { await OnEnterRebootAsync(0, 2); });

            // After the rescan, the next state comes from nextState again. Initialize queues
            // nothing after Reboot.
            stateMachine.Configure(State.UninstallAndRescan)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .PermitDynamic(Trigger.Success, () => GetNextState())
                .OnEntryAsync(async () => { await OnEnterUninstallAndRescanAsync(1, 2); });
        }

        #region - Start -

        /// <summary>
        /// True only when every bit of field is already set in processed. For example, with
        /// processed = CalibrationData | PowerModeData, asking for CalibrationData gives true and
        /// asking for StylusData gives false.
        /// </summary>
        private bool AlreadySaved(SelbeVioSettingsStep field)
        {
            return ((processed & field) == field);
        }
        
        /// <summary>
        /// The order of these blocks sets the order in which the steps run. A supported step is
        /// always added to expected, even when it is skipped as already saved. So expected
        /// describes the device and processed describes progress.
        /// </summary>
        protected async Task OnEnterInitializeAsync()
        {
            // Build the 'nextState' list correctly based on the device's compatibilities

            if (device.Supports.AuxiliaryPortData)
            {
                expected |= SelbeVioSettingsStep.AuxiliaryPortData;
                // Save Complete - Goto next stage
                if (!AlreadySaved(SelbeVioSettingsStep.AuxiliaryPortData))
                    nextState.Add(State.SaveAuxiliaryPortData);
            }

            if (device.Supports.CalibrationData)
            {
                expected |= SelbeVioSettingsStep.CalibrationData;
                // Save Complete - Goto next stage
                if (!AlreadySaved(SelbeVioSettingsStep.CalibrationData))
                    nextState.Add(State.SaveCalibrationData);
            }

            if (device.Supports.CalibrationDataEx)
            {
                expected |= SelbeVioSettingsStep.CalibrationDataEx;
                // Save Complete - Goto next stage
                if (!AlreadySaved(SelbeVioSettingsStep.CalibrationDataEx))
                    nextState.Add(State.SaveCalibrationDataEx);
            }

            if (device.Supports.PowerModeData)
            {
                expected |= SelbeVioSettingsStep.PowerModeData;
                // Save Complete - Goto next stage
                if (!AlreadySaved(SelbeVioSettingsStep.PowerModeData))
                    nextState.Add(State.SavePowerModeData);
            }

            if (device.Supports.RegionsMaskData)
            {
                expected |= SelbeVioSettingsStep.RegionsMaskData;
                // Save Complete - Goto next stage
                if (!AlreadySaved(SelbeVioSettingsStep.RegionsMaskData))
                    nextState.Add(State.SaveRegionsMaskData);
            }

            if (device.Supports.ScreenMaskData)
            {
                expected |= SelbeVioSettingsStep.ScreenMaskData;
                // Save Complete - Goto next stage
                if (!AlreadySaved(SelbeVioSettingsStep.ScreenMaskData))
                    nextState.Add(State.SaveScreenMaskData);
            }

            if (device.Supports.StylusData)
            {
                expected |= SelbeVioSettingsStep.StylusData;
                // Save Complete - Goto next stage
                if (!AlreadySaved(SelbeVioSettingsStep.StylusData))
                    nextState.Add(State.SaveStylusData);
            }

            if (device.Supports.StylusShadowsData)
            {
                expected |= SelbeVioSettingsStep.StylusShadowsData;
                // Save Complete - Goto next stage
                if (!AlreadySaved(SelbeVioSettingsStep.StylusShadowsData))
                    nextState.Add(State.SaveStylusShadowsData);
            }

            if (device.Supports.TouchTransformData)
            {
                expected |= SelbeVioSettingsStep.TouchTransformData;
                // Save Complete - Goto next stage
                if (!AlreadySaved(SelbeVioSettingsStep.TouchTransformData))
                    nextState.Add(State.SaveTouchTransformData);
            }

            if (device.Supports.WaterReportData)
            {
                expected |= SelbeVioSettingsStep.WaterReportData;
                // Save Complete - Goto next stage
                if (!AlreadySaved(SelbeVioSettingsStep.WaterReportData))
                    nextState.Add(State.SaveWaterReportData);
            }

            if (device.Supports.TouchModesData)
            {
                expected |= SelbeVioSettingsStep.TouchModesData;
                // Save Complete - Goto next stage
                if (!AlreadySaved(SelbeVioSettingsStep.TouchModesData))
                {
                    // The USB pipe prompt only appears when touch modes will really be saved and a
                    // dialog service exists. OK sets needsRescan and Cancel clears it. Without a
                    // dialog, needsRescan keeps whatever value it already had.
                    nextState.Add(State.SaveTouchModesData);

                    // Need to prompt the user if we've changed any usb pipes - pot rescan is required
                    if (userSettings.UsbPipesDirty && (commonDialog != null))
                    {
                        // Show a dialog and get the response outside the UI task
                        var r = await commonDialog.ShowMessageBoxAsync(LocalizationProviderHelper.GetText("Config_UsbPipeChange"), WpfMessageBoxButton.OKCancel, WpfMessageBoxImage.CircleWarning);

                        needsRescan = (r == WpfMessageBoxResult.OK);
                    }
                }
            }

            if (device.Supports.VirtualButtonData)
            {
                expected |= SelbeVioSettingsStep.VirtualButtonData;
                // Save Complete - Goto next stage
                if (!AlreadySaved(SelbeVioSettingsStep.VirtualButtonData))
                    nextState.Add(State.SaveVirtualButtons);
            }

            // Reboot and ResetCallibration are mutually exclusive. Exactly one of them is queued,
            // and always last, so nextState is never empty after Initialize.
            if (needsRescan)
            {
                // Find the matching device by path and use this to restart / rescan (only one device will be there any way) so need to add this now
                match = selbeVioService.HidDevices.Where(d => d.DevicePath.Equals(device.DevicePath, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();

                // The match is looked up here, before Reboot runs. Paths compare
                // case-insensitively, and FirstOrDefault leaves match null when no HID device has
                // the same path.
                nextState.Add(State.Reboot);
            }
            else
            {
                nextState.Add(State.ResetCallibration);
            }

            // Now decide whether we need to add delay between each step - e.g. for the scary reboot and reset calibration steps
            if (progressType != SelbeVioSettingsProgressType.None)
            {
                // The delay between steps is only enabled when progress is being reported.
                needsDelay = true;

                // The dialog and the command line both consume the same progressObservable. Either
                // one may be absent independently.
                if (commonDialog != null)
                    commonDialog.ShowUpdateProgressDialog(progressObservable, LocalizationProviderHelper.GetText("Config_Applying"), GetProgressTimeout(progressType), true, Translations.Hide);

                if (commandlineService != null)
                    commandlineService.WriteMessagesToCommandLineFromUpdateProgressObs(progressObservable);
            }

            // Success must fire only after nextState is fully built, because the dynamic
            // transition out of Initialize reads it.
            await FireTriggerAsync(Trigger.Success);
        }

        #endregion
    }
}
