using SelbeVio.Events;

namespace SelbeVio.Devices.HidAnalog
{
    /// <summary>
    /// How a reboot request is answered: the device may go away before it acknowledges.
    /// </summary>
    public static class HidAnalogReboot
    {
        /// <summary>
        /// True when the reboot was acknowledged, or the device went away or stopped answering
        /// because it is rebooting.
        /// </summary>
        public static bool IsAccepted(AcknowledgeState state)
        {
            return state == AcknowledgeState.Success || state == AcknowledgeState.Ok
                || state == AcknowledgeState.DeviceDisconnected || state == AcknowledgeState.Timeout;
        }
    }
}
