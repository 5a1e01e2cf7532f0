using System;
using System.Collections.Generic;

namespace SelbeVio.Dashboard.Core.Events
{
    /// <summary>
    /// Sent on the message bus when a camera is picked (Id -1: none) in the device configuration
    /// with the given instance id, with the LEDs that camera sees.
    /// </summary>
    public class CameraSelectedEvent
    {
        public CameraSelectedEvent(int id, IList<Led> leds, Guid instanceId)
        {
            Id = id;
            Leds = leds;
            InstanceId = instanceId;
        }

        public int Id { get; }

        public IList<Led> Leds { get; }

        public Guid InstanceId { get; }
    }
}
