/*
 * Runs a Stateless state machine that checks the device's settings groups one at a time against
 * defaultSettings. Run moves Start to Initialize, whose entry handler records each supported group
 * in expected and its compare state in nextState. After that, each Success goes wherever
 * GetNextState points. Every compare state reads one report from device, builds the matching
 * report from defaultSettings through SettingsConverter, compares the two and hands the outcome to
 * EndStepAsync. Cancel and Complete return to Start on Success, and Error returns by way of
 * Complete.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SelbeVio.Dashboard.Core.Extensions;
using SelbeVio.Dashboard.Resources.Services;
using SelbeVio.Data;
using SelbeVio.Events;
using SelbeVio.Services;
using Stateless;

namespace SelbeVio.Dashboard.Core.Settings
{
    /// <summary>
    /// Checks that the settings stored in the device are its defaults: reads each group that a
    /// reset restores and compares it with the same group of the default settings. The first
    /// group that differs ends the run in Error with that group's message, e.g.
    /// Config_CompareCalibrationDataFailed.
    /// </summary>
    public class SelbeVioSettingsTest : SelbeVioSettingsAction<SelbeVioSettingsTest.State>
    {
        /// <summary>
        /// Start and Complete are passed to the base constructor. Error and Cancel can be entered
        /// from Initialize and from every compare state. Each Compare state checks one settings
        /// group.
        /// </summary>
        public enum State
        {
            Start,
            Complete,
            Error,
            Cancel,
            Initialize,
            CompareCalibrationData,
            CompareCalibrationDataEx,
            CompareScreenMaskData,
            CompareStylusData,
            CompareStylusShadowsData,
            CompareWaterReportData,
            CompareTouchModesData
        }

        /// <summary>
        /// Stateless by default throws for a trigger that a state neither permits nor ignores. The
        /// rest states therefore list Ignore for every trigger they do not permit, so those
        /// triggers are dropped there.
        /// </summary>
        public SelbeVioSettingsTest(ISelbeVioService service, ISelbeVioSelection sel, ICommonDialogService cd) :
            base(service, sel, cd, State.Start, State.Complete)
        {
            // Late Success, Error or Cancel triggers that reach Start are dropped; only Run moves
            // on, to Initialize.
            stateMachine.Configure(State.Start)
                .Ignore(Trigger.Success)
                .Ignore(Trigger.Error)
                .Ignore(Trigger.Cancel)
                .Permit(Trigger.Run, State.Initialize)
                .OnEntryAsync(OnEnterStartAsync)
                .OnExitAsync(OnExitStartAsync);

            // Run is ignored here, so a new run can begin only after Success has taken the machine
            // back to Start.
            stateMachine.Configure(State.Complete)
                .Ignore(Trigger.Error)
                .Ignore(Trigger.Cancel)
                .Ignore(Trigger.Run)
                .Permit(Trigger.Success, State.Start)
                .OnEntryAsync(OnEnterCompleteAsync);

            // errorTrigger is a trigger with parameters, and OnEnterErrorAsync runs only when
            // Error is entered through it. Success then leads to Complete rather than straight to
            // Start.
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

            // PermitDynamic calls GetNextState when Success fires, not here, so it sees the
            // nextState entries that OnEnterInitializeAsync has just added.
            stateMachine.Configure(State.Initialize)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .PermitDynamic(Trigger.Success, () => GetNextState())
                .OnEntryAsync(OnEnterInitializeAsync);

            // Each lambda reads defaultSettings when its state is entered, not when the
            // constructor runs, so the null check in OnEnterInitializeAsync covers every compare.
            Configure(State.CompareCalibrationData, SelbeVioSettingsStep.CalibrationData,
                async () => Compare(await device.ReadCalibrationDataAsync(RequestTimeout, Token), SettingsConverter.DeviceSettingsToCalibrationData(defaultSettings)));
            Configure(State.CompareCalibrationDataEx, SelbeVioSettingsStep.CalibrationDataEx,
                async () => Compare(await device.ReadCalibrationDataExAsync(RequestTimeout, Token), SettingsConverter.DeviceSettingsToCalibrationDataEx(defaultSettings)));
            Configure(State.CompareScreenMaskData, SelbeVioSettingsStep.ScreenMaskData,
                async () => Compare(await device.ReadScreenMaskDataAsync(RequestTimeout, Token), SettingsConverter.DeviceSettingsToScreenMaskData(defaultSettings)));
            Configure(State.CompareStylusData, SelbeVioSettingsStep.StylusData,
                async () => Compare(await device.ReadStylusDataAsync(RequestTimeout, Token), SettingsConverter.DeviceSettingsToStylusData(defaultSettings)));
            Configure(State.CompareStylusShadowsData, SelbeVioSettingsStep.StylusShadowsData,
                async () => Compare(await device.ReadStylusShadowsDataAsync(RequestTimeout, Token), SettingsConverter.DeviceSettingsToStylusShadowsData(defaultSettings)));
            Configure(State.CompareWaterReportData, SelbeVioSettingsStep.WaterReportData,
                async () => Compare(await device.ReadWaterReportDataAsync(RequestTimeout, Token), SettingsConverter.DeviceSettingsToWaterReportData(defaultSettings)));
            Configure(State.CompareTouchModesData, SelbeVioSettingsStep.TouchModesData,
                async () => Compare(await device.ReadTouchModesDataAsync(RequestTimeout, Token), SettingsConverter.DeviceSettingsToTouchModesData(defaultSettings)));
        }

        /// <summary>
        /// Gives a compare state the same transitions as Initialize, so any compare can fail,
        /// cancel or move on. The state's name serves as the step's label.
        /// </summary>
        private void Configure(State state, SelbeVioSettingsStep step, Func<Task<AcknowledgeState>> compare)
        {
            stateMachine.Configure(state)
                .Permit(Trigger.Error, State.Error)
                .Permit(Trigger.Cancel, State.Cancel)
                .PermitDynamic(Trigger.Success, () => GetNextState())
                .OnEntryAsync(async () =>
                {
                    await BeginStepAsync(state.ToString(), 0, 1);
                    // The compare, including its device read, is awaited first; EndStepAsync then
                    // gets its AcknowledgeState with the state name and the step flag.
                    await EndStepAsync(await compare(), state.ToString(), step);
                });
        }

        /// <summary>
        /// Success when the read succeeded and every public field and property of the data read
        /// equals the default's; Fail when one differs; the read's own state when it failed.
        /// </summary>
        private static AcknowledgeState Compare<T>(AcknowledgeEvent<T> read, T expectedData)
        {
            // A failed read returns its own state instead of Fail, so a read problem is reported
            // apart from a mismatch.
            if (read.Failed)
                return read.State;

            return SettingsDataComparer.DataEquals(read.Data, expectedData) ? AcknowledgeState.Success : AcknowledgeState.Fail;
        }

        /// <summary>
        /// Queues a comparison for each group the device supports. Without default settings
        /// there is nothing to compare with, and the run fails.
        /// </summary>
        private async Task OnEnterInitializeAsync()
        {
            // After the error is fired the method returns, so nothing is queued and Success is
            // never fired.
            if (defaultSettings == null)
            {
                await FireErrorAsync(AcknowledgeState.InvalidUsage, "MissingDeviceSettings".GetTextOrKey());
                return;
            }

            // States are added in the order of these calls. A group the device does not support
            // adds neither its flag to expected nor its state to nextState. Regions mask, power
            // mode, touch transform, auxiliary port and virtual button data are not queued here.
            Queue(device.Supports.CalibrationData, SelbeVioSettingsStep.CalibrationData, State.CompareCalibrationData);
            Queue(device.Supports.CalibrationDataEx, SelbeVioSettingsStep.CalibrationDataEx, State.CompareCalibrationDataEx);
            Queue(device.Supports.ScreenMaskData, SelbeVioSettingsStep.ScreenMaskData, State.CompareScreenMaskData);
            Queue(device.Supports.StylusData, SelbeVioSettingsStep.StylusData, State.CompareStylusData);
            Queue(device.Supports.StylusShadowsData, SelbeVioSettingsStep.StylusShadowsData, State.CompareStylusShadowsData);
            Queue(device.Supports.WaterReportData, SelbeVioSettingsStep.WaterReportData, State.CompareWaterReportData);
            Queue(device.Supports.TouchModesData, SelbeVioSettingsStep.TouchModesData, State.CompareTouchModesData);

            // Success fires only after all seven Queue calls, so GetNextState chooses from the
            // complete list.
            await FireTriggerAsync(Trigger.Success);
        }

        private void Queue(bool supported, SelbeVioSettingsStep step, State state)
        {
            // Example: with expected holding CalibrationData (4), a supported StylusData (128)
            // makes it 132 and appends CompareStylusData.
            if (supported)
            {
                expected |= step;
                nextState.Add(state);
            }
        }
    }
}
