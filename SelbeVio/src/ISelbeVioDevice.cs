/*
 * Declares the contract a SelbeVio frame object offers: opening and closing, identity, pushed
 * report streams and a long run of device requests. Most settings come as a family of ten members:
 * a blocking Get with an out value and a blocking Set, both returning an AcknowledgeState, plus
 * four Task forms of each. The four Task forms take no argument, a CancellationToken, a
 * millisecond timeout, or both. Reads return the value inside AcknowledgeEvent<T>, and writes
 * return a bare AcknowledgeEvent. Overloads of one family are sometimes declared far apart, which
 * changes nothing for callers, since C# resolves them by signature.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SelbeVio.Events;
using SelbeVio.Models;

namespace SelbeVio
{
    /// <summary>
    /// A SelbeVio touch frame, over HID or a serial port: its identity and state, the reports it
    /// publishes, and every request it answers (SelbeVioDeviceShell holds the shared behaviour).
    /// </summary>
    public interface ISelbeVioDevice : IDisposable
    {
        /// <summary>
        /// These are the last three async setters of the palm rejection radius family, whose
        /// getters, blocking setter and parameterless async setter are declared much further down.
        /// milliSecondsTimeout is an int count of milliseconds, and the CancellationToken overloads
        /// give the caller a way to cancel the request.
        /// </summary>
        Task<AcknowledgeEvent> SetStylusPalmRejectionRadiusAsync(ushort data, CancellationToken token);
        Task<AcknowledgeEvent> SetStylusPalmRejectionRadiusAsync(ushort data, int milliSecondsTimeout);
        Task<AcknowledgeEvent> SetStylusPalmRejectionRadiusAsync(ushort data, int milliSecondsTimeout, CancellationToken token);
        /// <summary>
        /// Area values for the stylus, eraser and water shadow settings travel as ushort, so they
        /// range from 0 to 65535. The blocking getter hands the read value back through out data,
        /// and its return value is the AcknowledgeState of the exchange, so compare it with
        /// AcknowledgeState.Success before relying on data.
        /// </summary>
        AcknowledgeState GetStylusShadowMaximumArea(out ushort data);
        /// <summary>
        /// This parameterless async form takes neither a timeout nor a token. The caller cannot
        /// cancel it, and the implementation chooses how long it waits.
        /// </summary>
        Task<AcknowledgeEvent<ushort>> GetStylusShadowMaximumAreaAsync();
        Task<AcknowledgeEvent<ushort>> GetStylusShadowMaximumAreaAsync(CancellationToken token);
        Task<AcknowledgeEvent<ushort>> GetStylusShadowMaximumAreaAsync(int milliSecondsTimeout);
        /// <summary>
        /// Awaiting any of these gives an AcknowledgeEvent&lt;ushort&gt;. Its Successful property
        /// is true only for AcknowledgeState.Success, so Ok or any other state reads as Failed. Its
        /// Retries property reports how many tries the exchange took.
        /// </summary>
        Task<AcknowledgeEvent<ushort>> GetStylusShadowMaximumAreaAsync(int milliSecondsTimeout, CancellationToken token);
        /// <summary>
        /// Setters take the new value directly and answer with a state only. The ushort parameter
        /// already limits the area to 0 to 65535, so a negative number cannot reach this call
        /// without an explicit cast.
        /// </summary>
        AcknowledgeState SetStylusShadowMaximumArea(ushort data);
        Task<AcknowledgeEvent> SetStylusShadowMaximumAreaAsync(ushort data);
        Task<AcknowledgeEvent> SetStylusShadowMaximumAreaAsync(ushort data, CancellationToken token);
        Task<AcknowledgeEvent> SetStylusShadowMaximumAreaAsync(ushort data, int milliSecondsTimeout);
        Task<AcknowledgeEvent> SetStylusShadowMaximumAreaAsync(ushort data, int milliSecondsTimeout, CancellationToken token);
        /// <summary>
        /// This minimum-area family has the same ten-member shape as the maximum-area family above
        /// it. The two are separate requests, each with its own acknowledgement.
        /// </summary>
        AcknowledgeState GetStylusShadowMinimumArea(out ushort data);
        Task<AcknowledgeEvent<ushort>> GetStylusShadowMinimumAreaAsync();
        Task<AcknowledgeEvent<ushort>> GetStylusShadowMinimumAreaAsync(CancellationToken token);
        Task<AcknowledgeEvent<ushort>> GetStylusShadowMinimumAreaAsync(int milliSecondsTimeout);
        Task<AcknowledgeEvent<ushort>> GetStylusShadowMinimumAreaAsync(int milliSecondsTimeout, CancellationToken token);
        AcknowledgeState SetStylusShadowMinimumArea(ushort data);
        Task<AcknowledgeEvent> SetStylusShadowMinimumAreaAsync(ushort data);
        Task<AcknowledgeEvent> SetStylusShadowMinimumAreaAsync(ushort data, CancellationToken token);
        Task<AcknowledgeEvent> SetStylusShadowMinimumAreaAsync(ushort data, int milliSecondsTimeout);
        Task<AcknowledgeEvent> SetStylusShadowMinimumAreaAsync(ushort data, int milliSecondsTimeout, CancellationToken token);
        /// <summary>
        /// Thresholds, deadbands, sensitivities, amounts and frequencies in this interface are
        /// single bytes, 0 to 255, so a value computed as an int must be narrowed by the caller
        /// before it is passed to a setter.
        /// </summary>
        AcknowledgeState GetStylusUpThreshold(out byte data);
        Task<AcknowledgeEvent<byte>> GetStylusUpThresholdAsync();
        Task<AcknowledgeEvent<byte>> GetStylusUpThresholdAsync(CancellationToken token);
        Task<AcknowledgeEvent<byte>> GetStylusUpThresholdAsync(int milliSecondsTimeout);
        Task<AcknowledgeEvent<byte>> GetStylusUpThresholdAsync(int milliSecondsTimeout, CancellationToken token);
        AcknowledgeState SetStylusUpThreshold(byte data);
        Task<AcknowledgeEvent> SetStylusUpThresholdAsync(byte data);
        Task<AcknowledgeEvent> SetStylusUpThresholdAsync(byte data, CancellationToken token);
        Task<AcknowledgeEvent> SetStylusUpThresholdAsync(byte data, int milliSecondsTimeout);
        Task<AcknowledgeEvent> SetStylusUpThresholdAsync(byte data, int milliSecondsTimeout, CancellationToken token);
        /// <summary>
        /// TouchModesData is read as a whole object rather than as one scalar. The blocking form
        /// fills it through out data, and the async forms place it in the event's Data.
        /// </summary>
        AcknowledgeState ReadTouchModesData(out TouchModesData data);
        Task<AcknowledgeEvent<TouchModesData>> ReadTouchModesDataAsync();
        Task<AcknowledgeEvent<TouchModesData>> ReadTouchModesDataAsync(CancellationToken token);
        Task<AcknowledgeEvent<TouchModesData>> ReadTouchModesDataAsync(int milliSecondsTimeout);
        Task<AcknowledgeEvent<TouchModesData>> ReadTouchModesDataAsync(int milliSecondsTimeout, CancellationToken token);
        /// <summary>
        /// The write takes a complete TouchModesData object rather than separate fields, so a
        /// caller changing one part has to supply the rest in the same object.
        /// </summary>
        AcknowledgeState WriteTouchModesData(TouchModesData data);
        Task<AcknowledgeEvent> WriteTouchModesDataAsync(TouchModesData data);
        Task<AcknowledgeEvent> WriteTouchModesDataAsync(TouchModesData data, CancellationToken token);
        Task<AcknowledgeEvent> WriteTouchModesDataAsync(TouchModesData data, int milliSecondsTimeout);
        Task<AcknowledgeEvent> WriteTouchModesDataAsync(TouchModesData data, int milliSecondsTimeout, CancellationToken token);
        AcknowledgeState GetHoverThreshold(out byte data);
        Task<AcknowledgeEvent<byte>> GetHoverThresholdAsync();
        Task<AcknowledgeEvent<byte>> GetHoverThresholdAsync(CancellationToken token);
        Task<AcknowledgeEvent<byte>> GetHoverThresholdAsync(int milliSecondsTimeout);
        Task<AcknowledgeEvent<byte>> GetHoverThresholdAsync(int milliSecondsTimeout, CancellationToken token);
        AcknowledgeState SetHoverThreshold(byte data);
        Task<AcknowledgeEvent> SetHoverThresholdAsync(byte data);
        Task<AcknowledgeEvent> SetHoverThresholdAsync(byte data, CancellationToken token);
        Task<AcknowledgeEvent> SetHoverThresholdAsync(byte data, int milliSecondsTimeout);
        Task<AcknowledgeEvent> SetHoverThresholdAsync(byte data, int milliSecondsTimeout, CancellationToken token);
        /// <summary>
        /// On/off switches travel as bool. The mouse data, move-track mode, pipe and right-click
        /// families from here to the sensitivity family each follow the same ten-member shape.
        /// </summary>
        AcknowledgeState GetMouseDataEnable(out bool data);
        Task<AcknowledgeEvent<bool>> GetMouseDataEnableAsync();
        Task<AcknowledgeEvent<bool>> GetMouseDataEnableAsync(CancellationToken token);
        Task<AcknowledgeEvent<bool>> GetMouseDataEnableAsync(int milliSecondsTimeout);
        Task<AcknowledgeEvent<bool>> GetMouseDataEnableAsync(int milliSecondsTimeout, CancellationToken token);
        AcknowledgeState SetMouseDataEnable(bool data);
        Task<AcknowledgeEvent> SetMouseDataEnableAsync(bool data);
        Task<AcknowledgeEvent> SetMouseDataEnableAsync(bool data, CancellationToken token);
        Task<AcknowledgeEvent> SetMouseDataEnableAsync(bool data, int milliSecondsTimeout);
        Task<AcknowledgeEvent> SetMouseDataEnableAsync(bool data, int milliSecondsTimeout, CancellationToken token);
        AcknowledgeState GetMouseDeadband(out byte data);
        Task<AcknowledgeEvent<byte>> GetMouseDeadbandAsync();
        Task<AcknowledgeEvent<byte>> GetMouseDeadbandAsync(CancellationToken token);
        Task<AcknowledgeEvent<byte>> GetMouseDeadbandAsync(int milliSecondsTimeout);
        Task<AcknowledgeEvent<byte>> GetMouseDeadbandAsync(int milliSecondsTimeout, CancellationToken token);
        AcknowledgeState SetMouseDeadband(byte data);
        Task<AcknowledgeEvent> SetMouseDeadbandAsync(byte data);
        Task<AcknowledgeEvent> SetMouseDeadbandAsync(byte data, CancellationToken token);
        Task<AcknowledgeEvent> SetMouseDeadbandAsync(byte data, int milliSecondsTimeout);
        Task<AcknowledgeEvent> SetMouseDeadbandAsync(byte data, int milliSecondsTimeout, CancellationToken token);
        /// <summary>
        /// MouseMode is an enum, and C# lets any value of its underlying type be cast to it. A
        /// number that names no member therefore still compiles and is passed on as it stands.
        /// </summary>
        AcknowledgeState GetMouseMode(out MouseMode data);
        Task<AcknowledgeEvent<MouseMode>> GetMouseModeAsync();
        Task<AcknowledgeEvent<MouseMode>> GetMouseModeAsync(CancellationToken token);
        Task<AcknowledgeEvent<MouseMode>> GetMouseModeAsync(int milliSecondsTimeout);
        Task<AcknowledgeEvent<MouseMode>> GetMouseModeAsync(int milliSecondsTimeout, CancellationToken token);
        AcknowledgeState SetMouseMode(MouseMode data);
        Task<AcknowledgeEvent> SetMouseModeAsync(MouseMode data);
        Task<AcknowledgeEvent> SetMouseModeAsync(MouseMode data, CancellationToken token);
        Task<AcknowledgeEvent> SetMouseModeAsync(MouseMode data, int milliSecondsTimeout);
        Task<AcknowledgeEvent> SetMouseModeAsync(MouseMode data, int milliSecondsTimeout, CancellationToken token);
        AcknowledgeState GetMouseMoveTrackModeEnable(out bool data);
        Task<AcknowledgeEvent<bool>> GetMouseMoveTrackModeEnableAsync();
        Task<AcknowledgeEvent<bool>> GetMouseMoveTrackModeEnableAsync(CancellationToken token);
        Task<AcknowledgeEvent<bool>> GetMouseMoveTrackModeEnableAsync(int milliSecondsTimeout);
        Task<AcknowledgeEvent<bool>> GetMouseMoveTrackModeEnableAsync(int milliSecondsTimeout, CancellationToken token);
        AcknowledgeState SetMouseMoveTrackModeEnable(bool data);
        Task<AcknowledgeEvent> SetMouseMoveTrackModeEnableAsync(bool data);
        Task<AcknowledgeEvent> SetMouseMoveTrackModeEnableAsync(bool data, CancellationToken token);
        Task<AcknowledgeEvent> SetMouseMoveTrackModeEnableAsync(bool data, int milliSecondsTimeout);
        Task<AcknowledgeEvent> SetMouseMoveTrackModeEnableAsync(bool data, int milliSecondsTimeout, CancellationToken token);
        AcknowledgeState GetMousePipeEnable(out bool data);
        Task<AcknowledgeEvent<bool>> GetMousePipeEnableAsync();
        Task<AcknowledgeEvent<bool>> GetMousePipeEnableAsync(CancellationToken token);
        Task<AcknowledgeEvent<bool>> GetMousePipeEnableAsync(int milliSecondsTimeout);
        Task<AcknowledgeEvent<bool>> GetMousePipeEnableAsync(int milliSecondsTimeout, CancellationToken token);
        AcknowledgeState SetMousePipeEnable(bool data);
        Task<AcknowledgeEvent> SetMousePipeEnableAsync(bool data);
        Task<AcknowledgeEvent> SetMousePipeEnableAsync(bool data, CancellationToken token);
        Task<AcknowledgeEvent> SetMousePipeEnableAsync(bool data, int milliSecondsTimeout);
        Task<AcknowledgeEvent> SetMousePipeEnableAsync(bool data, int milliSecondsTimeout, CancellationToken token);
        AcknowledgeState GetMouseRightClickEnable(out bool data);
        Task<AcknowledgeEvent<bool>> GetMouseRightClickEnableAsync();
        Task<AcknowledgeEvent<bool>> GetMouseRightClickEnableAsync(CancellationToken token);
        Task<AcknowledgeEvent<bool>> GetMouseRightClickEnableAsync(int milliSecondsTimeout);
        Task<AcknowledgeEvent<bool>> GetMouseRightClickEnableAsync(int milliSecondsTimeout, CancellationToken token);
        AcknowledgeState SetMouseRightClickEnable(bool data);
        Task<AcknowledgeEvent> SetMouseRightClickEnableAsync(bool data);
        Task<AcknowledgeEvent> SetMouseRightClickEnableAsync(bool data, CancellationToken token);
        Task<AcknowledgeEvent> SetMouseRightClickEnableAsync(bool data, int milliSecondsTimeout);
        Task<AcknowledgeEvent> SetMouseRightClickEnableAsync(bool data, int milliSecondsTimeout, CancellationToken token);
        AcknowledgeState GetMouseRightClickSensitivity(out byte data);
        Task<AcknowledgeEvent<byte>> GetMouseRightClickSensitivityAsync();
        Task<AcknowledgeEvent<byte>> GetMouseRightClickSensitivityAsync(CancellationToken token);
        Task<AcknowledgeEvent<byte>> GetMouseRightClickSensitivityAsync(int milliSecondsTimeout);
        Task<AcknowledgeEvent<byte>> GetMouseRightClickSensitivityAsync(int milliSecondsTimeout, CancellationToken token);
        AcknowledgeState SetMouseRightClickSensitivity(byte data);
        Task<AcknowledgeEvent> SetMouseRightClickSensitivityAsync(byte data);
        Task<AcknowledgeEvent> SetMouseRightClickSensitivityAsync(byte data, CancellationToken token);
        Task<AcknowledgeEvent> SetMouseRightClickSensitivityAsync(byte data, int milliSecondsTimeout);
        Task<AcknowledgeEvent> SetMouseRightClickSensitivityAsync(byte data, int milliSecondsTimeout, CancellationToken token);
        /// <summary>
        /// Four bool families follow, data and pipe switches for SelbeVioTouch and WindowsTouch,
        /// each with ten overloads. Each switch is its own request with its own acknowledgement, so
        /// changing two of them takes two calls.
        /// </summary>
        AcknowledgeState GetSelbeVioTouchDataEnable(out bool data);
        Task<AcknowledgeEvent<bool>> GetSelbeVioTouchDataEnableAsync();
        Task<AcknowledgeEvent<bool>> GetSelbeVioTouchDataEnableAsync(CancellationToken token);
        Task<AcknowledgeEvent<bool>> GetSelbeVioTouchDataEnableAsync(int milliSecondsTimeout);
        Task<AcknowledgeEvent<bool>> GetSelbeVioTouchDataEnableAsync(int milliSecondsTimeout, CancellationToken token);
        AcknowledgeState SetSelbeVioTouchDataEnable(bool data);
        Task<AcknowledgeEvent> SetSelbeVioTouchDataEnableAsync(bool data);
        Task<AcknowledgeEvent> SetSelbeVioTouchDataEnableAsync(bool data, CancellationToken token);
        Task<AcknowledgeEvent> SetSelbeVioTouchDataEnableAsync(bool data, int milliSecondsTimeout);
        Task<AcknowledgeEvent> SetSelbeVioTouchDataEnableAsync(bool data, int milliSecondsTimeout, CancellationToken token);
        AcknowledgeState GetSelbeVioTouchPipeEnable(out bool data);
        Task<AcknowledgeEvent<bool>> GetSelbeVioTouchPipeEnableAsync();
        Task<AcknowledgeEvent<bool>> GetSelbeVioTouchPipeEnableAsync(CancellationToken token);
        Task<AcknowledgeEvent<bool>> GetSelbeVioTouchPipeEnableAsync(int milliSecondsTimeout);
        Task<AcknowledgeEvent<bool>> GetSelbeVioTouchPipeEnableAsync(int milliSecondsTimeout, CancellationToken token);
        AcknowledgeState SetSelbeVioTouchPipeEnable(bool data);
        Task<AcknowledgeEvent> SetSelbeVioTouchPipeEnableAsync(bool data);
        Task<AcknowledgeEvent> SetSelbeVioTouchPipeEnableAsync(bool data, CancellationToken token);
        Task<AcknowledgeEvent> SetSelbeVioTouchPipeEnableAsync(bool data, int milliSecondsTimeout);
        Task<AcknowledgeEvent> SetSelbeVioTouchPipeEnableAsync(bool data, int milliSecondsTimeout, CancellationToken token);
        AcknowledgeState GetWindowsTouchDataEnable(out bool data);
        Task<AcknowledgeEvent<bool>> GetWindowsTouchDataEnableAsync();
        Task<AcknowledgeEvent<bool>> GetWindowsTouchDataEnableAsync(CancellationToken token);
        Task<AcknowledgeEvent<bool>> GetWindowsTouchDataEnableAsync(int milliSecondsTimeout);
        Task<AcknowledgeEvent<bool>> GetWindowsTouchDataEnableAsync(int milliSecondsTimeout, CancellationToken token);
        AcknowledgeState SetWindowsTouchDataEnable(bool data);
        Task<AcknowledgeEvent> SetWindowsTouchDataEnableAsync(bool data);
        Task<AcknowledgeEvent> SetWindowsTouchDataEnableAsync(bool data, CancellationToken token);
        Task<AcknowledgeEvent> SetWindowsTouchDataEnableAsync(bool data, int milliSecondsTimeout);
        Task<AcknowledgeEvent> SetWindowsTouchDataEnableAsync(bool data, int milliSecondsTimeout, CancellationToken token);
        AcknowledgeState GetWindowsTouchPipeEnable(out bool data);
        Task<AcknowledgeEvent<bool>> GetWindowsTouchPipeEnableAsync();
        Task<AcknowledgeEvent<bool>> GetWindowsTouchPipeEnableAsync(CancellationToken token);
        Task<AcknowledgeEvent<bool>> GetWindowsTouchPipeEnableAsync(int milliSecondsTimeout);
        Task<AcknowledgeEvent<bool>> GetWindowsTouchPipeEnableAsync(int milliSecondsTimeout, CancellationToken token);
        AcknowledgeState SetWindowsTouchPipeEnable(bool data);
        Task<AcknowledgeEvent> SetWindowsTouchPipeEnableAsync(bool data);
        Task<AcknowledgeEvent> SetWindowsTouchPipeEnableAsync(bool data, CancellationToken token);
        Task<AcknowledgeEvent> SetWindowsTouchPipeEnableAsync(bool data, int milliSecondsTimeout);
        Task<AcknowledgeEvent> SetWindowsTouchPipeEnableAsync(bool data, int milliSecondsTimeout, CancellationToken token);
        /// <summary>
        /// Touch transform data is read and written as one TouchTransformData object. The read and
        /// write forms taking both a timeout and a token are declared a few entries below, next to
        /// the Mac transform switch, but overload resolution makes them part of the same set.
        /// </summary>
        AcknowledgeState ReadTouchTransformData(out TouchTransformData data);
        Task<AcknowledgeEvent<TouchTransformData>> ReadTouchTransformDataAsync();
        Task<AcknowledgeEvent<TouchTransformData>> ReadTouchTransformDataAsync(CancellationToken token);
        Task<AcknowledgeEvent<TouchTransformData>> ReadTouchTransformDataAsync(int milliSecondsTimeout);
        AcknowledgeState WriteTouchTransformData(TouchTransformData data);
        Task<AcknowledgeEvent> WriteTouchTransformDataAsync(TouchTransformData data);
        Task<AcknowledgeEvent> WriteTouchTransformDataAsync(TouchTransformData data, CancellationToken token);
        Task<AcknowledgeEvent> WriteTouchTransformDataAsync(TouchTransformData data, int milliSecondsTimeout);
        /// <summary>
        /// This is the blocking getter of the Mac transform switch. Its async forms and setters
        /// start a few entries below, after the touch transform and water report overloads declared
        /// between them.
        /// </summary>
        AcknowledgeState GetMacTransformEnable(out bool data);
        Task<AcknowledgeEvent<TouchTransformData>> ReadTouchTransformDataAsync(int milliSecondsTimeout, CancellationToken token);
        Task<AcknowledgeEvent> WriteTouchTransformDataAsync(TouchTransformData data, int milliSecondsTimeout, CancellationToken token);
        /// <summary>
        /// The fully qualified names used from here on resolve to the same types as the short names
        /// elsewhere, because the file imports System.Threading, System.Threading.Tasks and
        /// SelbeVio.Events. WaterReportData lives in the SelbeVio namespace itself.
        /// </summary>
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<SelbeVio.WaterReportData>> ReadWaterReportDataAsync(int milliSecondsTimeout, System.Threading.CancellationToken token);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> WriteWaterReportDataAsync(SelbeVio.WaterReportData data, int milliSecondsTimeout, System.Threading.CancellationToken token);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<bool>> GetMacTransformEnableAsync();
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<bool>> GetMacTransformEnableAsync(System.Threading.CancellationToken token);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<bool>> GetMacTransformEnableAsync(int milliSecondsTimeout);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<bool>> GetMacTransformEnableAsync(int milliSecondsTimeout, System.Threading.CancellationToken token);
        SelbeVio.Events.AcknowledgeState SetMacTransformEnable(bool data);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetMacTransformEnableAsync(bool data);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetMacTransformEnableAsync(bool data, System.Threading.CancellationToken token);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetMacTransformEnableAsync(bool data, int milliSecondsTimeout);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetMacTransformEnableAsync(bool data, int milliSecondsTimeout, System.Threading.CancellationToken token);
        /// <summary>
        /// Orientation travels as the ScreenOrientation enum. As with MouseMode, an undefined
        /// numeric value can be cast in and passed to the setter.
        /// </summary>
        SelbeVio.Events.AcknowledgeState GetScreenOrientation(out SelbeVio.ScreenOrientation data);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<SelbeVio.ScreenOrientation>> GetScreenOrientationAsync();
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<SelbeVio.ScreenOrientation>> GetScreenOrientationAsync(System.Threading.CancellationToken token);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<SelbeVio.ScreenOrientation>> GetScreenOrientationAsync(int milliSecondsTimeout);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<SelbeVio.ScreenOrientation>> GetScreenOrientationAsync(int milliSecondsTimeout, System.Threading.CancellationToken token);
        SelbeVio.Events.AcknowledgeState SetScreenOrientation(SelbeVio.ScreenOrientation data);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetScreenOrientationAsync(SelbeVio.ScreenOrientation data);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetScreenOrientationAsync(SelbeVio.ScreenOrientation data, System.Threading.CancellationToken token);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetScreenOrientationAsync(SelbeVio.ScreenOrientation data, int milliSecondsTimeout);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetScreenOrientationAsync(SelbeVio.ScreenOrientation data, int milliSecondsTimeout, System.Threading.CancellationToken token);
        /// <summary>
        /// The transform is typed as object in both directions, so the compiler checks nothing
        /// about it. A caller must cast the value it reads, and it chooses what to pass the setter
        /// with no compile-time check of the type.
        /// </summary>
        SelbeVio.Events.AcknowledgeState GetTransform(out object data);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<object>> GetTransformAsync();
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<object>> GetTransformAsync(System.Threading.CancellationToken token);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<object>> GetTransformAsync(int milliSecondsTimeout);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<object>> GetTransformAsync(int milliSecondsTimeout, System.Threading.CancellationToken token);
        SelbeVio.Events.AcknowledgeState SetTransform(object data);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetTransformAsync(object data);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetTransformAsync(object data, System.Threading.CancellationToken token);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetTransformAsync(object data, int milliSecondsTimeout);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetTransformAsync(object data, int milliSecondsTimeout, System.Threading.CancellationToken token);
        /// <summary>
        /// Transform mode is carried as a bool, on or off, in its getter and its setter alike.
        /// </summary>
        SelbeVio.Events.AcknowledgeState GetTransformMode(out bool data);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<bool>> GetTransformModeAsync();
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<bool>> GetTransformModeAsync(System.Threading.CancellationToken token);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<bool>> GetTransformModeAsync(int milliSecondsTimeout);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<bool>> GetTransformModeAsync(int milliSecondsTimeout, System.Threading.CancellationToken token);
        SelbeVio.Events.AcknowledgeState SetTransformMode(bool data);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetTransformModeAsync(bool data);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetTransformModeAsync(bool data, System.Threading.CancellationToken token);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetTransformModeAsync(bool data, int milliSecondsTimeout);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetTransformModeAsync(bool data, int milliSecondsTimeout, System.Threading.CancellationToken token);
        /// <summary>
        /// Water report data has the same read and write shape as touch modes: one object filled
        /// through out data or placed in the event's Data. Its forms with both timeout and token
        /// are declared earlier, beside the touch transform overloads.
        /// </summary>
        SelbeVio.Events.AcknowledgeState ReadWaterReportData(out SelbeVio.WaterReportData data);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<SelbeVio.WaterReportData>> ReadWaterReportDataAsync();
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<SelbeVio.WaterReportData>> ReadWaterReportDataAsync(System.Threading.CancellationToken token);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<SelbeVio.WaterReportData>> ReadWaterReportDataAsync(int milliSecondsTimeout);
        SelbeVio.Events.AcknowledgeState WriteWaterReportData(SelbeVio.WaterReportData data);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> WriteWaterReportDataAsync(SelbeVio.WaterReportData data);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> WriteWaterReportDataAsync(SelbeVio.WaterReportData data, System.Threading.CancellationToken token);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> WriteWaterReportDataAsync(SelbeVio.WaterReportData data, int milliSecondsTimeout);
        /// <summary>
        /// The water reject amount is a byte, 0 to 255. The reject mode that follows is a
        /// WaterRejectMode enum, so the two settings are written with separate requests.
        /// </summary>
        SelbeVio.Events.AcknowledgeState GetWaterRejectAmount(out byte data);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<byte>> GetWaterRejectAmountAsync();
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<byte>> GetWaterRejectAmountAsync(System.Threading.CancellationToken token);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<byte>> GetWaterRejectAmountAsync(int milliSecondsTimeout);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<byte>> GetWaterRejectAmountAsync(int milliSecondsTimeout, System.Threading.CancellationToken token);
        SelbeVio.Events.AcknowledgeState SetWaterRejectAmount(byte data);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetWaterRejectAmountAsync(byte data);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetWaterRejectAmountAsync(byte data, System.Threading.CancellationToken token);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetWaterRejectAmountAsync(byte data, int milliSecondsTimeout);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetWaterRejectAmountAsync(byte data, int milliSecondsTimeout, System.Threading.CancellationToken token);
        SelbeVio.Events.AcknowledgeState GetWaterRejectMode(out SelbeVio.WaterRejectMode data);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<SelbeVio.WaterRejectMode>> GetWaterRejectModeAsync();
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<SelbeVio.WaterRejectMode>> GetWaterRejectModeAsync(System.Threading.CancellationToken token);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<SelbeVio.WaterRejectMode>> GetWaterRejectModeAsync(int milliSecondsTimeout);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<SelbeVio.WaterRejectMode>> GetWaterRejectModeAsync(int milliSecondsTimeout, System.Threading.CancellationToken token);
        SelbeVio.Events.AcknowledgeState SetWaterRejectMode(SelbeVio.WaterRejectMode data);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetWaterRejectModeAsync(SelbeVio.WaterRejectMode data);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetWaterRejectModeAsync(SelbeVio.WaterRejectMode data, System.Threading.CancellationToken token);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetWaterRejectModeAsync(SelbeVio.WaterRejectMode data, int milliSecondsTimeout);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetWaterRejectModeAsync(SelbeVio.WaterRejectMode data, int milliSecondsTimeout, System.Threading.CancellationToken token);
        /// <summary>
        /// The water shadow maximum and minimum areas are ushort values, 0 to 65535, each with its
        /// own family of ten members.
        /// </summary>
        SelbeVio.Events.AcknowledgeState GetWaterShadowMaximumArea(out ushort data);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<ushort>> GetWaterShadowMaximumAreaAsync();
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<ushort>> GetWaterShadowMaximumAreaAsync(System.Threading.CancellationToken token);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<ushort>> GetWaterShadowMaximumAreaAsync(int milliSecondsTimeout);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<ushort>> GetWaterShadowMaximumAreaAsync(int milliSecondsTimeout, System.Threading.CancellationToken token);
        SelbeVio.Events.AcknowledgeState SetWaterShadowMaximumArea(ushort data);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetWaterShadowMaximumAreaAsync(ushort data);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetWaterShadowMaximumAreaAsync(ushort data, System.Threading.CancellationToken token);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetWaterShadowMaximumAreaAsync(ushort data, int milliSecondsTimeout);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetWaterShadowMaximumAreaAsync(ushort data, int milliSecondsTimeout, System.Threading.CancellationToken token);
        SelbeVio.Events.AcknowledgeState GetWaterShadowMinimumArea(out ushort data);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<ushort>> GetWaterShadowMinimumAreaAsync();
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<ushort>> GetWaterShadowMinimumAreaAsync(System.Threading.CancellationToken token);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<ushort>> GetWaterShadowMinimumAreaAsync(int milliSecondsTimeout);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent<ushort>> GetWaterShadowMinimumAreaAsync(int milliSecondsTimeout, System.Threading.CancellationToken token);
        SelbeVio.Events.AcknowledgeState SetWaterShadowMinimumArea(ushort data);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetWaterShadowMinimumAreaAsync(ushort data);
        System.Threading.Tasks.Task<SelbeVio.Events.AcknowledgeEvent> SetWaterShadowMinimumAreaAsync(ushort data, System.Threading.CancellationToken token);
        /// <summary>
        /// UInt16 is the same type as ushort, so these two overloads complete the water shadow
        /// minimum family declared just above.
        /// </summary>
        Task<AcknowledgeEvent> SetWaterShadowMinimumAreaAsync(UInt16 data, int milliSecondsTimeout);
        Task<AcknowledgeEvent> SetWaterShadowMinimumAreaAsync(UInt16 data, int milliSecondsTimeout, CancellationToken token);
        /// <summary>
        /// Five output groups follow: angle, angle Ex, clear, LED and playback. In this interface
        /// each group is write-only, with a blocking form, three short async forms here, and a form
        /// taking timeout and token with the full overloads at the end of the interface.
        /// </summary>
        AcknowledgeState WriteOutputAngleData(OutputAngleData data);
        Task<AcknowledgeEvent> WriteOutputAngleDataAsync(OutputAngleData data);
        Task<AcknowledgeEvent> WriteOutputAngleDataAsync(OutputAngleData data, CancellationToken token);
        Task<AcknowledgeEvent> WriteOutputAngleDataAsync(OutputAngleData data, int milliSecondsTimeout);
        /// <summary>
        /// OutputAngleDataEx has its own request group, separate from OutputAngleData. Each takes
        /// its own data type.
        /// </summary>
        AcknowledgeState WriteOutputAngleDataEx(OutputAngleDataEx data);
        Task<AcknowledgeEvent> WriteOutputAngleDataExAsync(OutputAngleDataEx data);
        Task<AcknowledgeEvent> WriteOutputAngleDataExAsync(OutputAngleDataEx data, CancellationToken token);
        Task<AcknowledgeEvent> WriteOutputAngleDataExAsync(OutputAngleDataEx data, int milliSecondsTimeout);
        AcknowledgeState WriteOutputClearData(OutputClearData data);
        Task<AcknowledgeEvent> WriteOutputClearDataAsync(OutputClearData data);
        Task<AcknowledgeEvent> WriteOutputClearDataAsync(OutputClearData data, CancellationToken token);
        Task<AcknowledgeEvent> WriteOutputClearDataAsync(OutputClearData data, int milliSecondsTimeout);
        AcknowledgeState WriteOutputLedData(OutputLedData data);
        Task<AcknowledgeEvent> WriteOutputLedDataAsync(OutputLedData data);
        Task<AcknowledgeEvent> WriteOutputLedDataAsync(OutputLedData data, CancellationToken token);
        Task<AcknowledgeEvent> WriteOutputLedDataAsync(OutputLedData data, int milliSecondsTimeout);
        AcknowledgeState WriteOutputPlaybackData(OutputPlaybackData data);
        Task<AcknowledgeEvent> WriteOutputPlaybackDataAsync(OutputPlaybackData data);
        Task<AcknowledgeEvent> WriteOutputPlaybackDataAsync(OutputPlaybackData data, CancellationToken token);
        Task<AcknowledgeEvent> WriteOutputPlaybackDataAsync(OutputPlaybackData data, int milliSecondsTimeout);
        /// <summary>
        /// Identity and transport values are read-only, and none of them has a setter.
        /// ConnectionType tells callers which kind of link the object uses.
        /// </summary>
        string DevicePath { get; }
        string Name { get; }
        string Serial { get; }
        SelbeVioVersion Version { get; }
        SelbeVioSupports Supports { get; }
        ConnectionType ConnectionType { get; }
        /// <summary>
        /// GetConfiguration returns a DeviceConfiguration directly, with no acknowledgement state.
        /// RequestSetupDataAsync is the request form whose answer arrives wrapped in
        /// AcknowledgeEvent&lt;DeviceConfiguration&gt;, along with its state and retry count.
        /// </summary>
        DeviceConfiguration GetConfiguration();
        /// <summary>
        /// Opening reports its outcome as a plain bool, not an AcknowledgeState. OpenDeviceAsync
        /// and CloseDeviceAsync further down are the Task forms of this pair.
        /// </summary>
        bool OpenDevice();
        void CloseDevice();
        /// <summary>
        /// Returns nothing, so the caller gets no state or error report back from this call.
        /// </summary>
        void ResetRollingBlobCounter();
        /// <summary>
        /// These are the stylus shadows read and write forms that take both a timeout and a token.
        /// Their blocking and shorter async overloads are declared further down.
        /// </summary>
        Task<AcknowledgeEvent<StylusShadowsData>> ReadStylusShadowsDataAsync(int milliSecondsTimeout,CancellationToken token);
        Task<AcknowledgeEvent> WriteStylusShadowsDataAsync(StylusShadowsData data,int milliSecondsTimeout,CancellationToken token);
        /// <summary>
        /// In this interface the eraser maximum area is set through this single overload, which
        /// needs both a timeout and a token. The minimum area that follows has the full ten-member
        /// family.
        /// </summary>
        Task<AcknowledgeEvent> SetEraserMaximumAreaAsync(ushort data,int milliSecondsTimeout,CancellationToken token);
        AcknowledgeState GetEraserMinimumArea(out ushort data);
        Task<AcknowledgeEvent<ushort>> GetEraserMinimumAreaAsync();
        Task<AcknowledgeEvent<ushort>> GetEraserMinimumAreaAsync(CancellationToken token);
        Task<AcknowledgeEvent<ushort>> GetEraserMinimumAreaAsync(int milliSecondsTimeout);
        Task<AcknowledgeEvent<ushort>> GetEraserMinimumAreaAsync(int milliSecondsTimeout,CancellationToken token);
        AcknowledgeState SetEraserMinimumArea(ushort data);
        Task<AcknowledgeEvent> SetEraserMinimumAreaAsync(ushort data);
        Task<AcknowledgeEvent> SetEraserMinimumAreaAsync(ushort data,CancellationToken token);
        Task<AcknowledgeEvent> SetEraserMinimumAreaAsync(ushort data,int milliSecondsTimeout);
        Task<AcknowledgeEvent> SetEraserMinimumAreaAsync(ushort data,int milliSecondsTimeout,CancellationToken token);
        /// <summary>
        /// The stylus enable switch is a bool family of ten members, and the stylus maximum and
        /// minimum area families after it are ushort.
        /// </summary>
        AcknowledgeState GetStylusEnable(out bool data);
        Task<AcknowledgeEvent<bool>> GetStylusEnableAsync();
        Task<AcknowledgeEvent<bool>> GetStylusEnableAsync(CancellationToken token);
        Task<AcknowledgeEvent<bool>> GetStylusEnableAsync(int milliSecondsTimeout);
        Task<AcknowledgeEvent<bool>> GetStylusEnableAsync(int milliSecondsTimeout,CancellationToken token);
        AcknowledgeState SetStylusEnable(bool data);
        Task<AcknowledgeEvent> SetStylusEnableAsync(bool data);
        Task<AcknowledgeEvent> SetStylusEnableAsync(bool data,CancellationToken token);
        Task<AcknowledgeEvent> SetStylusEnableAsync(bool data,int milliSecondsTimeout);
        Task<AcknowledgeEvent> SetStylusEnableAsync(bool data,int milliSecondsTimeout,CancellationToken token);
        AcknowledgeState GetStylusMaximumArea(out ushort data);
        Task<AcknowledgeEvent<ushort>> GetStylusMaximumAreaAsync();
        Task<AcknowledgeEvent<ushort>> GetStylusMaximumAreaAsync(CancellationToken token);
        Task<AcknowledgeEvent<ushort>> GetStylusMaximumAreaAsync(int milliSecondsTimeout);
        Task<AcknowledgeEvent<ushort>> GetStylusMaximumAreaAsync(int milliSecondsTimeout,CancellationToken token);
        AcknowledgeState SetStylusMaximumArea(ushort data);
        Task<AcknowledgeEvent> SetStylusMaximumAreaAsync(ushort data);
        Task<AcknowledgeEvent> SetStylusMaximumAreaAsync(ushort data,CancellationToken token);
        Task<AcknowledgeEvent> SetStylusMaximumAreaAsync(ushort data,int milliSecondsTimeout);
        Task<AcknowledgeEvent> SetStylusMaximumAreaAsync(ushort data,int milliSecondsTimeout,CancellationToken token);
        AcknowledgeState GetStylusMinimumArea(out ushort data);
        Task<AcknowledgeEvent<ushort>> GetStylusMinimumAreaAsync();
        Task<AcknowledgeEvent<ushort>> GetStylusMinimumAreaAsync(CancellationToken token);
        Task<AcknowledgeEvent<ushort>> GetStylusMinimumAreaAsync(int milliSecondsTimeout);
        Task<AcknowledgeEvent<ushort>> GetStylusMinimumAreaAsync(int milliSecondsTimeout,CancellationToken token);
        AcknowledgeState SetStylusMinimumArea(ushort data);
        Task<AcknowledgeEvent> SetStylusMinimumAreaAsync(ushort data);
        Task<AcknowledgeEvent> SetStylusMinimumAreaAsync(ushort data,CancellationToken token);
        Task<AcknowledgeEvent> SetStylusMinimumAreaAsync(ushort data,int milliSecondsTimeout);
        Task<AcknowledgeEvent> SetStylusMinimumAreaAsync(ushort data,int milliSecondsTimeout,CancellationToken token);
        /// <summary>
        /// These blocking and shorter async stylus shadows overloads pair with the full-argument
        /// forms declared earlier, so the set of read forms is complete without a
        /// timeout-only-with-token duplicate here.
        /// </summary>
        AcknowledgeState ReadStylusShadowsData(out StylusShadowsData data);
        Task<AcknowledgeEvent<StylusShadowsData>> ReadStylusShadowsDataAsync();
        Task<AcknowledgeEvent<StylusShadowsData>> ReadStylusShadowsDataAsync(CancellationToken token);
        Task<AcknowledgeEvent<StylusShadowsData>> ReadStylusShadowsDataAsync(int milliSecondsTimeout);
        AcknowledgeState WriteStylusShadowsData(StylusShadowsData data);
        Task<AcknowledgeEvent> WriteStylusShadowsDataAsync(StylusShadowsData data);
        Task<AcknowledgeEvent> WriteStylusShadowsDataAsync(StylusShadowsData data,CancellationToken token);
        Task<AcknowledgeEvent> WriteStylusShadowsDataAsync(StylusShadowsData data,int milliSecondsTimeout);
        /// <summary>
        /// The eraser shadow maximum and minimum areas are ushort families of ten members each,
        /// like the stylus and water shadow areas.
        /// </summary>
        AcknowledgeState GetEraserShadowMaximumArea(out ushort data);
        Task<AcknowledgeEvent<ushort>> GetEraserShadowMaximumAreaAsync();
        Task<AcknowledgeEvent<ushort>> GetEraserShadowMaximumAreaAsync(CancellationToken token);
        Task<AcknowledgeEvent<ushort>> GetEraserShadowMaximumAreaAsync(int milliSecondsTimeout);
        Task<AcknowledgeEvent<ushort>> GetEraserShadowMaximumAreaAsync(int milliSecondsTimeout,CancellationToken token);
        AcknowledgeState SetEraserShadowMaximumArea(ushort data);
        Task<AcknowledgeEvent> SetEraserShadowMaximumAreaAsync(ushort data);
        Task<AcknowledgeEvent> SetEraserShadowMaximumAreaAsync(ushort data,CancellationToken token);
        Task<AcknowledgeEvent> SetEraserShadowMaximumAreaAsync(ushort data,int milliSecondsTimeout);
        Task<AcknowledgeEvent> SetEraserShadowMaximumAreaAsync(ushort data,int milliSecondsTimeout,CancellationToken token);
        AcknowledgeState GetEraserShadowMinimumArea(out ushort data);
        Task<AcknowledgeEvent<ushort>> GetEraserShadowMinimumAreaAsync();
        Task<AcknowledgeEvent<ushort>> GetEraserShadowMinimumAreaAsync(CancellationToken token);
        Task<AcknowledgeEvent<ushort>> GetEraserShadowMinimumAreaAsync(int milliSecondsTimeout);
        Task<AcknowledgeEvent<ushort>> GetEraserShadowMinimumAreaAsync(int milliSecondsTimeout,CancellationToken token);
        AcknowledgeState SetEraserShadowMinimumArea(ushort data);
        Task<AcknowledgeEvent> SetEraserShadowMinimumAreaAsync(ushort data);
        Task<AcknowledgeEvent> SetEraserShadowMinimumAreaAsync(ushort data,CancellationToken token);
        Task<AcknowledgeEvent> SetEraserShadowMinimumAreaAsync(ushort data,int milliSecondsTimeout);
        Task<AcknowledgeEvent> SetEraserShadowMinimumAreaAsync(ushort data,int milliSecondsTimeout,CancellationToken token);
        /// <summary>
        /// IRFrequency is carried as a byte, 0 to 255. This contract applies no unit or conversion
        /// to it.
        /// </summary>
        AcknowledgeState GetIRFrequency(out byte data);
        Task<AcknowledgeEvent<byte>> GetIRFrequencyAsync();
        Task<AcknowledgeEvent<byte>> GetIRFrequencyAsync(CancellationToken token);
        Task<AcknowledgeEvent<byte>> GetIRFrequencyAsync(int milliSecondsTimeout);
        Task<AcknowledgeEvent<byte>> GetIRFrequencyAsync(int milliSecondsTimeout,CancellationToken token);
        AcknowledgeState SetIRFrequency(byte data);
        Task<AcknowledgeEvent> SetIRFrequencyAsync(byte data);
        Task<AcknowledgeEvent> SetIRFrequencyAsync(byte data,CancellationToken token);
        Task<AcknowledgeEvent> SetIRFrequencyAsync(byte data,int milliSecondsTimeout);
        Task<AcknowledgeEvent> SetIRFrequencyAsync(byte data,int milliSecondsTimeout,CancellationToken token);
        /// <summary>
        /// The palm rejection radius is a ushort. Its setters that take a token or timeout opened
        /// the interface, so this getter family and the two setters below complete it.
        /// </summary>
        AcknowledgeState GetStylusPalmRejectionRadius(out ushort data);
        Task<AcknowledgeEvent<ushort>> GetStylusPalmRejectionRadiusAsync();
        Task<AcknowledgeEvent<ushort>> GetStylusPalmRejectionRadiusAsync(CancellationToken token);
        Task<AcknowledgeEvent<ushort>> GetStylusPalmRejectionRadiusAsync(int milliSecondsTimeout);
        Task<AcknowledgeEvent<ushort>> GetStylusPalmRejectionRadiusAsync(int milliSecondsTimeout,CancellationToken token);
        AcknowledgeState SetStylusPalmRejectionRadius(ushort data);
        /// <summary>
        /// This is the only async setter of the radius without a timeout or token. It takes one
        /// argument, so it cannot be confused with the overloads at the top.
        /// </summary>
        Task<AcknowledgeEvent> SetStylusPalmRejectionRadiusAsync(ushort data);
        /// <summary>
        /// A parameterless form whose answer carries the DeviceConfiguration in Data. The overload
        /// taking timeout and token is declared with the other full forms near the end.
        /// </summary>
        Task<AcknowledgeEvent<DeviceConfiguration>> RequestSetupDataAsync();
        /// <summary>
        /// The calibration reset carries no data, so the acknowledgement state is the whole answer.
        /// </summary>
        Task<AcknowledgeEvent> ResetCalibrationAsync();
        /// <summary>
        /// The debug LED has a write here and a read further down, both using DebugLedData, and
        /// each has a form taking timeout and token near the end.
        /// </summary>
        Task<AcknowledgeEvent> WriteToggleDebugLEDAsync(DebugLedData data);
        /// <summary>
        /// Pass-through data has this short write. Its read exists only in the form taking timeout
        /// and token further down.
        /// </summary>
        Task<AcknowledgeEvent> WriteComPassThroughDataAsync(ComPassThroughData data);
        Task<AcknowledgeEvent<PowerModeData>> ReadPowerModeDataAsync();
        Task<AcknowledgeEvent> WritePowerModeDataAsync(PowerModeData data);
        /// <summary>
        /// This is the only form of this request in the interface. It takes no timeout or token,
        /// and it returns the switch as a bool in Data.
        /// </summary>
        Task<AcknowledgeEvent<bool>> GetTouchRejectEnableAsync();
        Task<AcknowledgeEvent<string>> GetSerialNumberAsync();
        /// <summary>
        /// This string setter is separate from WriteSerialNumberDataAsync further down, which takes
        /// a SerialNumberData object instead.
        /// </summary>
        Task<AcknowledgeEvent> SetSerialNumberAsync(string serialNumber);
        /// <summary>
        /// The CompilerState is read through out data, and the same type comes back in Data from
        /// both async overloads.
        /// </summary>
        AcknowledgeState GetCompilerOptions(out CompilerState data);
        Task<AcknowledgeEvent<CompilerState>> GetCompilerOptionsAsync();
        Task<AcknowledgeEvent<DebugLedData>> ReadToggleDebugLEDAsync();
        /// <summary>
        /// The same DataInjectionSetupData type is also returned by ReadDataInjectionSetupDataAsync
        /// further down, which takes a timeout and token.
        /// </summary>
        Task<AcknowledgeEvent<DataInjectionSetupData>> GetDataInjectionSetupAsync();
        Task<AcknowledgeEvent<CompilerState>> GetCompilerOptionsAsync(int milliSecondsTimeout, CancellationToken token);
        /// <summary>
        /// Read-only status, exposed as three independent properties rather than one combined
        /// state.
        /// </summary>
        bool IsDisposed { get; }
        bool IsOpen { get; }
        bool IsConnected { get; }
        /// <summary>
        /// Plain settable properties, changed at once with no await or acknowledgement, unlike the
        /// request methods that return an AcknowledgeState or AcknowledgeEvent.
        /// </summary>
        bool EnableTouchData { get; set; }
        bool EnableShapeData { get; set; }
        bool EnableAngleData { get; set; }
        bool EnableLedData { get; set; }
        bool EnableCommunicationData { get; set; }
        /// <summary>
        /// LogOn and DataInjectionLogOn are separate bool properties, so each can be switched
        /// without touching the other.
        /// </summary>
        bool LogOn { get; set; }
        bool DataInjectionLogOn { get; set; }
        bool ResetLedDataFlag { get; set; }
        /// <summary>
        /// Each report stream is an IObservable. A caller calls Subscribe with an observer,
        /// receives items through OnNext, and disposes the IDisposable that Subscribe returns to
        /// stop receiving them.
        /// </summary>
        IObservable<CalibrationStatus> CalibrationStatusObservable { get; }
        IObservable<Camera> CameraSetupObservable { get; }
        IObservable<DeviceConfiguration> DeviceConfigurationObservable { get; }
        IObservable<PhysicalSize> PhysicalSizeObservable { get; }
        /// <summary>
        /// The revision number and sensor status streams carry DeviceConfiguration, the same type
        /// as DeviceConfigurationObservable. Subscribers get the whole configuration object, not a
        /// dedicated revision or status type.
        /// </summary>
        IObservable<DeviceConfiguration> RevisionNumberObservable { get; }
        IObservable<DeviceConfiguration> SensorStatusObservable { get; }
        /// <summary>
        /// The angle, LED delta, shape, touch frame and touch streams each carry their own SelbeVio
        /// report type, so a handler is typed for one stream.
        /// </summary>
        IObservable<SelbeVioAngle> AngleReportObservable { get; }
        IObservable<SelbeVioLedDelta> LedDeltaReportObservable { get; }
        IObservable<SelbeVioShape> ShapeReportObservable { get; }
        IObservable<SelbeVioTouchFrame> TouchFrameReportObservable { get; }
        IObservable<SelbeVioTouch> TouchReportObservable { get; }
        IObservable<SelbeVioSensorPositions> SensorPositionsObservable { get; }
        /// <summary>
        /// Uses the same SelbeVioAngle type as AngleReportObservable, so one handler method can be
        /// subscribed to both streams.
        /// </summary>
        IObservable<SelbeVioAngle> BELDAZAAngleObservable { get; }
        IObservable<ResponseData> ComStatusObservable { get; }
        IObservable<RS103Info> RS103InfoObservable { get; }
        /// <summary>
        /// Eight streams carry the BIT data types, and three summary streams for CBIT, PBIT and
        /// IBIT follow, each typed with its own report class.
        /// </summary>
        IObservable<BITOpticalRangeData> BITOpticalRangeDataObservable { get; }
        IObservable<BITLEDScoreData> BITLEDScoreDataObservable { get; }
        IObservable<BITSensorScoreData> BITSensorScoreDataObservable { get; }
        IObservable<BITSensorLinearityData> BITSensorLinearityDataObservable { get; }
        IObservable<BITLEDStuckOnData> BITLEDStuckOnDataObservable { get; }
        IObservable<BITSensorNoiseData> BITSensorNoiseDataObservable { get; }
        IObservable<BITExceptionData> BITExceptionDataObservable { get; }
        IObservable<BITCRCData> BITCRCDataObservable { get; }
        IObservable<CBITSummaryReport> CBITSummaryObservable { get; }
        IObservable<PBITSummaryReport> PBITSummaryObservable { get; }
        IObservable<IBITSummaryReport> IBITSummaryObservable { get; }
        /// <summary>
        /// These are the Task forms of OpenDevice and CloseDevice. The open form yields the same
        /// bool outcome when awaited.
        /// </summary>
        Task<bool> OpenDeviceAsync();
        Task CloseDeviceAsync();
        /// <summary>
        /// DefaultTimeout is a settable int that sits beside the explicit milliSecondsTimeout
        /// parameters taken by many overloads.
        /// </summary>
        int DefaultTimeout { get; set; }
        /// <summary>
        /// The max contacts and legacy max contacts families both return MaxContactsData, so a
        /// caller reads either result the same way.
        /// </summary>
        AcknowledgeState RequestMaxContactsData(out MaxContactsData data);
        Task<AcknowledgeEvent<MaxContactsData>> RequestMaxContactsDataAsync();
        Task<AcknowledgeEvent<MaxContactsData>> RequestMaxContactsDataAsync(CancellationToken token);
        Task<AcknowledgeEvent<MaxContactsData>> RequestMaxContactsDataAsync(int milliSecondsTimeout);
        Task<AcknowledgeEvent<MaxContactsData>> RequestMaxContactsDataAsync(int milliSecondsTimeout, CancellationToken token);
        AcknowledgeState RequestMaxContactsLegacyData(out MaxContactsData data);
        Task<AcknowledgeEvent<MaxContactsData>> RequestMaxContactsLegacyDataAsync();
        Task<AcknowledgeEvent<MaxContactsData>> RequestMaxContactsLegacyDataAsync(CancellationToken token);
        Task<AcknowledgeEvent<MaxContactsData>> RequestMaxContactsLegacyDataAsync(int milliSecondsTimeout);
        Task<AcknowledgeEvent<MaxContactsData>> RequestMaxContactsLegacyDataAsync(int milliSecondsTimeout, CancellationToken token);
        /// <summary>
        /// The input PeekPokeMemoryData goes in, and a separate PeekPokeMemoryData comes back
        /// through out outputData, or through Data in the async forms. A caller should read results
        /// from that returned object.
        /// </summary>
        AcknowledgeState RequestPeekData(PeekPokeMemoryData inputData, out PeekPokeMemoryData outputData);
        Task<AcknowledgeEvent<PeekPokeMemoryData>> RequestPeekDataAsync(PeekPokeMemoryData data);
        Task<AcknowledgeEvent<PeekPokeMemoryData>> RequestPeekDataAsync(PeekPokeMemoryData data, CancellationToken token);
        Task<AcknowledgeEvent<PeekPokeMemoryData>> RequestPeekDataAsync(PeekPokeMemoryData data, int milliSecondsTimeout);
        Task<AcknowledgeEvent<PeekPokeMemoryData>> RequestPeekDataAsync(PeekPokeMemoryData data, int milliSecondsTimeout, CancellationToken token);
        /// <summary>
        /// The poke write takes the same PeekPokeMemoryData type as the peek and answers with a
        /// state only.
        /// </summary>
        AcknowledgeState WritePokeData(PeekPokeMemoryData data);
        Task<AcknowledgeEvent> WritePokeDataAsync(PeekPokeMemoryData data);
        Task<AcknowledgeEvent> WritePokeDataAsync(PeekPokeMemoryData data, CancellationToken token);
        Task<AcknowledgeEvent> WritePokeDataAsync(PeekPokeMemoryData data, int milliSecondsTimeout);
        Task<AcknowledgeEvent> WritePokeDataAsync(PeekPokeMemoryData data, int milliSecondsTimeout, CancellationToken token);
        /// <summary>
        /// Product name data comes back as a ProductNameData object, in the same five-form read
        /// shape as the other settings.
        /// </summary>
        AcknowledgeState ReadProductNameData(out ProductNameData data);
        Task<AcknowledgeEvent<ProductNameData>> ReadProductNameDataAsync();
        Task<AcknowledgeEvent<ProductNameData>> ReadProductNameDataAsync(CancellationToken token);
        Task<AcknowledgeEvent<ProductNameData>> ReadProductNameDataAsync(int milliSecondsTimeout);
        Task<AcknowledgeEvent<ProductNameData>> ReadProductNameDataAsync(int milliSecondsTimeout, CancellationToken token);
        /// <summary>
        /// The IBIT and PBIT test requests carry no data, so the returned state or event is the
        /// whole answer to each call.
        /// </summary>
        AcknowledgeState RequestIBITTest();
        Task<AcknowledgeEvent> RequestIBITTestAsync();
        Task<AcknowledgeEvent> RequestIBITTestAsync(CancellationToken token);
        Task<AcknowledgeEvent> RequestIBITTestAsync(int milliSecondsTimeout);
        Task<AcknowledgeEvent> RequestIBITTestAsync(int milliSecondsTimeout, CancellationToken token);
        AcknowledgeState RequestPBITTest();
        Task<AcknowledgeEvent> RequestPBITTestAsync();
        Task<AcknowledgeEvent> RequestPBITTestAsync(CancellationToken token);
        Task<AcknowledgeEvent> RequestPBITTestAsync(int milliSecondsTimeout);
        Task<AcknowledgeEvent> RequestPBITTestAsync(int milliSecondsTimeout, CancellationToken token);
        /// <summary>
        /// Many requests from here on are declared only in the form taking both a timeout and a
        /// token. A caller with nothing to cancel can pass CancellationToken.None.
        /// </summary>
        Task<AcknowledgeEvent> WriteComPassThroughDataAsync(ComPassThroughData data, int milliSecondsTimeout, CancellationToken token);
        Task<AcknowledgeEvent<ComPassThroughData>> ReadComPassThroughDataAsync(int milliSecondsTimeout, CancellationToken token);
        Task<AcknowledgeEvent<DataInjectionSetupData>> ReadDataInjectionSetupDataAsync(int milliSecondsTimeout, CancellationToken token);
        Task<AcknowledgeEvent> WriteToggleDebugLEDAsync(DebugLedData data, int milliSecondsTimeout, CancellationToken token);
        Task<AcknowledgeEvent<DebugLedData>> ReadToggleDebugLEDAsync(int milliSecondsTimeout, CancellationToken token);
        /// <summary>
        /// The byte id chooses which virtual button is read, 0 to 255. The write below takes only a
        /// VirtualButtonData object.
        /// </summary>
        Task<AcknowledgeEvent<VirtualButtonData>> ReadVirtualButtonDataAsync(byte id, int milliSecondsTimeout, CancellationToken token);
        Task<AcknowledgeEvent> WriteVirtualButtonDataAsync(VirtualButtonData data, int milliSecondsTimeout, CancellationToken token);
        Task<AcknowledgeEvent<AuxiliaryPortData>> ReadAuxiliaryPortDataAsync(int milliSecondsTimeout, CancellationToken token);
        Task<AcknowledgeEvent> WriteAuxiliaryPortDataAsync(AuxiliaryPortData data, int milliSecondsTimeout, CancellationToken token);
        /// <summary>
        /// The serial number as a SerialNumberData object, beside the string-based
        /// GetSerialNumberAsync and SetSerialNumberAsync declared earlier.
        /// </summary>
        Task<AcknowledgeEvent<SerialNumberData>> ReadSerialNumberDataAsync(int milliSecondsTimeout, CancellationToken token);
        Task<AcknowledgeEvent> WriteSerialNumberDataAsync(SerialNumberData data, int milliSecondsTimeout, CancellationToken token);
        /// <summary>
        /// The reboot request carries no data, so the acknowledgement state is the whole answer.
        /// </summary>
        Task<AcknowledgeEvent> RebootAsync(int milliSecondsTimeout, CancellationToken token);
        Task<AcknowledgeEvent> ResetCalibrationAsync(int milliSecondsTimeout, CancellationToken token);
        /// <summary>
        /// Unlike the other full overloads, this one takes a short slaveId first and an int
        /// retryCount after the token, so positional calls must keep that order.
        /// </summary>
        Task<AcknowledgeEvent> HidDetachAsync(short slaveId, int milliSecondsTimeout, CancellationToken token, int retryCount);
        Task<AcknowledgeEvent<DeviceConfiguration>> RequestSetupDataAsync(int milliSecondsTimeout, CancellationToken token);
        /// <summary>
        /// The revision number comes back as RevisionNumberData here, while
        /// RevisionNumberObservable pushes a DeviceConfiguration instead.
        /// </summary>
        Task<AcknowledgeEvent<RevisionNumberData>> ReadRevisionNumberDataAsync(int milliSecondsTimeout, CancellationToken token);
        /// <summary>
        /// CalibrationData and CalibrationDataEx are separate types, and each has its own read and
        /// write pair.
        /// </summary>
        Task<AcknowledgeEvent<CalibrationData>> ReadCalibrationDataAsync(int milliSecondsTimeout, CancellationToken token);
        Task<AcknowledgeEvent> WriteCalibrationDataAsync(CalibrationData data, int milliSecondsTimeout, CancellationToken token);
        Task<AcknowledgeEvent<CalibrationDataEx>> ReadCalibrationDataExAsync(int milliSecondsTimeout, CancellationToken token);
        Task<AcknowledgeEvent> WriteCalibrationDataExAsync(CalibrationDataEx data, int milliSecondsTimeout, CancellationToken token);
        Task<AcknowledgeEvent<PowerModeData>> ReadPowerModeDataAsync(int milliSecondsTimeout, CancellationToken token);
        Task<AcknowledgeEvent> WritePowerModeDataAsync(PowerModeData data, int milliSecondsTimeout, CancellationToken token);
        /// <summary>
        /// The regions mask and the screen mask are separate objects, each read and written whole
        /// through its own pair.
        /// </summary>
        Task<AcknowledgeEvent<RegionsMaskData>> ReadRegionsMaskDataAsync(int milliSecondsTimeout, CancellationToken token);
        Task<AcknowledgeEvent> WriteRegionsMaskDataAsync(RegionsMaskData data, int milliSecondsTimeout, CancellationToken token);
        Task<AcknowledgeEvent<ScreenMaskData>> ReadScreenMaskDataAsync(int milliSecondsTimeout, CancellationToken token);
        Task<AcknowledgeEvent> WriteScreenMaskDataAsync(ScreenMaskData data, int milliSecondsTimeout, CancellationToken token);
        /// <summary>
        /// The stylus data read and write exist only in the form taking timeout and token.
        /// </summary>
        Task<AcknowledgeEvent<StylusData>> ReadStylusDataAsync(int milliSecondsTimeout, CancellationToken token);
        Task<AcknowledgeEvent> WriteStylusDataAsync(StylusData data, int milliSecondsTimeout, CancellationToken token);
        /// <summary>
        /// These are the full forms of the five output writes whose shorter overloads were declared
        /// earlier in the interface.
        /// </summary>
        Task<AcknowledgeEvent> WriteOutputAngleDataAsync(OutputAngleData data, int milliSecondsTimeout, CancellationToken token);
        Task<AcknowledgeEvent> WriteOutputAngleDataExAsync(OutputAngleDataEx data, int milliSecondsTimeout, CancellationToken token);
        Task<AcknowledgeEvent> WriteOutputClearDataAsync(OutputClearData data, int milliSecondsTimeout, CancellationToken token);
        Task<AcknowledgeEvent> WriteOutputLedDataAsync(OutputLedData data, int milliSecondsTimeout, CancellationToken token);
        Task<AcknowledgeEvent> WriteOutputPlaybackDataAsync(OutputPlaybackData data, int milliSecondsTimeout, CancellationToken token);

    }
}
