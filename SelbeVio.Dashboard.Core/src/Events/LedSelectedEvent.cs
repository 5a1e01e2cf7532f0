using System;

namespace SelbeVio.Dashboard.Core.Events
{
    /// <summary>
    /// Sent on the message bus when an LED is picked (Id -1: none) in the device configuration
    /// with the given instance id.
    /// </summary>
    public class LedSelectedEvent
    {
        public LedSelectedEvent(int id, Guid instanceId)
        {
            Id = id;
            InstanceId = instanceId;
        }

        public int Id { get; }

        public Guid InstanceId { get; }
    }
}
