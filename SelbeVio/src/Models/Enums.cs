namespace SelbeVio
{
    /// <summary>
    /// How the application talks to a device: USB HID, a serial port, or plain USB (DFU).
    /// </summary>
    public enum ConnectionType
    {
        HID,
        UART,
        USB,
    }

    /// <summary>
    /// What a detected device is running. None is the default and counts as neither normal nor
    /// DFU mode; every value after Normal is a DFU (bootloader) mode.
    /// </summary>
    public enum DeviceMode
    {
        None = 0,
        Normal,
        HID,
        Firmware,
        NotFound,
        DFU_USB,
        DFU_BULK,
        DFU_SERIAL,
        Unnamed_Dfu,
    }

    public enum SelbeVioRefreshType
    {
        StopAndStart,
        UninstallAndRescan,
    }

    public enum DevicePowerMode : byte
    {
        Active = 0,
        Idle = 1,
        Sleep = 2,
        Standby = 3,
        Balanced = 4,
        Disabled = 5,
    }

    /// <summary>
    /// The status byte the device reports for each sensor bar. The order carries meaning: the
    /// optimisation stages lie between Start and Valid, and every status between Off and Inactive
    /// counts as optimising.
    /// </summary>
    public enum SensorBarStatus : byte
    {
        Off = 0,
        Start = 1,
        TanCalculate = 2,
        CalibrationInit = 3,
        CalibrationStart = 4,
        CalibrationPost = 5,
        Valid = 6,
        Inactive = 7,
        Connected = 8,
        NoPower = 9,
        NoCommunication = 10,
        CalibrationDone = 11,
        CalibrationTimeout = 12,
        DFUMode = 13,
        Faulted = 14,
        Calibrated = 15,
        Uncalibrated = 16,
        SleepCalibrated = 17,
    }

    public enum MouseMode : byte
    {
        Off = 0,
        Absolute = 1,
        Relative = 2,
    }

    public enum WaterRejectMode : byte
    {
        Off = 0,
        Water = 1,
        ShadowOrWater = 2,
    }

    public enum ScreenOrientation : byte
    {
        Landscape = 0,
        Portrait = 1,
        LandscapeFlipped = 2,
        PortraitFlipped = 3,
    }

    public enum CompilerState : byte
    {
        None = 0,
        DebugMode = 1,
        HidDebug = 2,
    }

    /// <summary>
    /// What the sensors report as LED data: nothing, all LEDs on, all off, or the LED values as
    /// raw readings, deltas or percent deltas.
    /// </summary>
    public enum DebugLedMode : byte
    {
        Disabled = 0,
        None = Disabled,
        NONE = Disabled,
        off = Disabled,
        Enabled = 1,
        LedsOff = 2,
        Raw = 3,
        Delta = 4,
        Percent = 5,
        Advanced = 6,
        COMPRESSED = 7,
        Num = 8,
    }

    /// <summary>
    /// Where a touch is in its life: down, moving, up. The other names are the same three states
    /// as other views call them.
    /// </summary>
    public enum TouchState
    {
        TouchDown = 0,
        TouchMove = 1,
        TouchUp = 2,
        Down = TouchDown,
        Begin = TouchDown,
        Enter = TouchDown,
        Move = TouchMove,
        Report = TouchMove,
        Update = TouchMove,
        Up = TouchUp,
        UP = TouchUp,
        End = TouchUp,
        Leave = TouchUp,
        Release = TouchUp,
    }

    /// <summary>
    /// The type of a touch report: 0 (finger) when either of the two top size bits is set, else
    /// 1 (a passive object: puck or passive stylus). Pen is an active pen.
    /// </summary>
    public enum TouchType
    {
        Finger = 0,
        Puck = 1,
        Passive = Puck,
        Stylus = Puck,
        Pen = 2,
    }

    /// <summary>
    /// The tip of a passive stylus: size bit 14 set means the fine tip (the stylus), clear the
    /// broad one (the eraser).
    /// </summary>
    public enum StylusMode
    {
        Broad = 0,
        Eraser = Broad,
        Fine = 1,
        Stylus = Fine,
    }

    public enum ShapeType : byte
    {
        None = 0,
        Rectangle = 1,
        Ellipse = 2,
        Polygon = 3,
    }

    public enum VirtualButtonType : byte
    {
        NoAssignment = 0,
        Off = NoAssignment,
        Keyboard = 1,
        RS232 = 2,
        TTL = 3,
        Norm_Direct = 4,
        Cross_Point = 5,
        Split = 6,
    }

    public enum ComPassThroughPacketType : byte
    {
        None = 0,
        Keyboard = 1,
        PortRS232 = 2,
        PortTTL = 3,
        DeviceState = 4,
    }

    public enum ComPassThroughKeyboardModifier : byte
    {
        None = 0,
        LeftControl = 0x01,
        LeftShift = 0x02,
        LeftAlt = 0x04,
        LeftGui = 0x08,
        RightControl = 0x10,
        RightShift = 0x20,
        RightAlt = 0x40,
        RightGui = 0x80,
    }

    public enum AuxPortFunction : byte
    {
        None = 0,
        Trigger = 1,
        MirrorMode = 2,
    }


    /// <summary>
    /// Serial port settings offered for a UART device; the value is the baud rate itself.
    /// </summary>
    public enum BaudRates : uint
    {
        Baud2400 = 2400,
        Baud4800 = 4800,
        Baud9600 = 9600,
        Baud14400 = 14400,
        Baud19200 = 19200,
        Baud38400 = 38400,
        Baud57600 = 57600,
        Baud115200 = 115200,
        Baud128000 = 128000,
        Baud256000 = 256000,
    }


    /// <summary>
    /// The data bits setting of a serial port as the auxiliary port parameter word packs it.
    /// </summary>
    public enum DataBits : byte
    {
        Seven = 0,
        Eight = 1,
    }
}

namespace SelbeVio.Parsers
{
    public enum GpioDirection : byte
    {
        Input = 0,
        Output = 1,
    }

    public enum GpioFunction : byte
    {
        None = 0,
        WakeOnSensorLow = 1,
    }

    /// <summary>
    /// Serial frame settings as the auxiliary port parameter word packs them (one bit for stop
    /// bits, two for parity).
    /// </summary>
    public enum Parity : byte
    {
        None = 0,
        Odd = 1,
        Even = 2,
    }

    public enum StopBits : byte
    {
        One = 0,
        Two = 1,
    }
}
