namespace SelbeVio
{
    /// <summary>
    /// Feature reports read from the device. The value is the report id (or, behind the Output
    /// and SubID prefix, the sub-command) that goes first in the report.
    /// </summary>
    public enum InFeatureReport : byte
    {
        Revision_Number = 0x01,
        MaxContacts = 0x02,
        CalibrationData = 0x03,
        CalibrationDataEx = 0x04,
        PowerMode = 0x05,
        ProductName = 0x06,
        TouchModes = 0x07,
        ScreenMask = 0x08,
        Stylus = 0x09,
        PeekMemory = 0x0A,
        PokeMemory = 0x0B,
        StylusShadows = 0x0C,
        TouchTransform = 0x0D,
        RegionsMask = 0x0E,
        Water = 0x0F,
        AuxiliaryPort = 0x10,
        Serial = 0x11,
        ToggleDebugLED = 0x12,
        ComPassThrough = 0x13,
        DataInjectionSetup = 0x14,
        VisionNumber = 0x15,
        VirtualButton1 = 0x21,
        VirtualButton2 = 0x22,
        VirtualButton3 = 0x23,
        VirtualButton4 = 0x24,
        VirtualButton5 = 0x25,
        VirtualButton6 = 0x26,
        VirtualButton7 = 0x27,
        VirtualButton8 = 0x28,
        MaxContactsLegacy = 0x30,
        SubIdGeneralDataRequestResponse = 0x40,
        Input = 0xF1,
        SubID = 0xF2,
    }

    /// <summary>
    /// Feature reports written to the device; a report that is both read and written has the same
    /// id in InFeatureReport.
    /// </summary>
    public enum OutFeatureReport : byte
    {
        RevisionNumberRequest = 0x01,
        MaxContactsRequest = 0x02,
        CalibrationData = 0x03,
        CalibrationDataEx = 0x04,
        SetPowerMode = 0x05,
        TouchModes = 0x07,
        ScreenMask = 0x08,
        Stylus = 0x09,
        PeekMemory = 0x0A,
        PokeMemory = 0x0B,
        StylusShadows = 0x0C,
        TouchTransform = 0x0D,
        RegionsMask = 0x0E,
        Water = 0x0F,
        AuxiliaryPort = 0x10,
        Serial = 0x11,
        ToggleDebugLED = 0x12,
        ComPassThrough = 0x13,
        DataInjectionSetupRequest = 0x14,
        VisionNumberRequest = 0x15,
        Setup = 0x16,
        ResetCalibration = 0x17,
        Configuration = 0x18,
        UsbMirror = 0x19,
        DFU = 0x1A,
        Reboot = 0x1B,
        VirtualButton1 = 0x21,
        VirtualButton2 = 0x22,
        VirtualButton3 = 0x23,
        VirtualButton4 = 0x24,
        VirtualButton5 = 0x25,
        VirtualButton6 = 0x26,
        VirtualButton7 = 0x27,
        VirtualButton8 = 0x28,
        MaxContactsLegacyRequest = 0x30,
        Output = 0xF0,
        SubID = 0xF2,
    }

    /// <summary>
    /// Input reports the device sends; the value is the report id in byte 0.
    /// </summary>
    public enum InputReport : byte
    {
        TouchData = 0x01,
        TouchDataAlt = 0x02,
        SetupData = 0x03,
        CameraData = 0x04,
        AngleData = 0x05,
        AngleCombinedData = 0x06,
        LedData = 0x07,
        ShapeData = 0x08,
        BELDAZAAngleData = 0x09,
        BITOpticalRange = 0x10,
        BITLEDScore = 0x11,
        BITSensorScore = 0x12,
        BITSensorLinearity = 0x13,
        BITLEDStuckOn = 0x14,
        BITSensorNoise = 0x15,
        BITException = 0x16,
        BITCRC = 0x17,
        CBITSummary = 0x18,
        PBITSummary = 0x19,
        IBITSummary = 0x1A,
    }

    /// <summary>
    /// Output reports written to the device; the value is the report id in byte 0.
    /// </summary>
    public enum OutputReport : byte
    {
        DebugAngleData = 0x01,
        DebugAngleDataEx = 0x02,
        PBITTest = 0x03,
        IBITTest = 0x04,
        DebugLedData = 0x05,
        DebugPlayBackData = 0x06,
        DebugClearData = 0x07,
        SpiLoopbackTest = 0x08,
    }

    internal static class GlobalValues
    {
        /// <summary>
        /// The feature report a sub-id read is answered in when the handler names it.
        /// </summary>
        public const byte SUB_ID_REQUEST = (byte)InFeatureReport.SubID;
    }
}

namespace SelbeVio.Parsers
{
    /// <summary>
    /// The header byte after the report id of a setup or camera input report.
    /// </summary>
    public enum HeaderType : byte
    {
        Size = 0x01,
        Setup = 0x02,
        Revision = 0x03,
        Status = 0x04,
        SensorPositions = 0x05,
        ReadAck = 0x06,
        WriteAck = 0x07,
        ComStatus = 0x08,
    }
}
