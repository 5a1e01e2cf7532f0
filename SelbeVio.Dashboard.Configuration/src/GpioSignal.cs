namespace SelbeVio.Dashboard.Configuration
{
    /// <summary>
    /// Level of a GPIO line on the auxiliary port. The control transfers page sends High as 0x01
    /// and anything else as 0x00.
    /// </summary>
    public enum GpioSignal
    {
        Low,
        High
    }
}
