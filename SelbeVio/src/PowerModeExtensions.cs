using System;

namespace SelbeVio
{
    public static class PowerModeExtensions
    {
        /// <summary>
        /// Gets the description for a power id.
        /// </summary>
        /// <param name="id">The PowerID.</param>
        /// <returns>A human readable description.</returns>
        public static string GetDescription(this DevicePowerMode id)
        {
            // Any value other than Active, Idle or Sleep throws, including an undefined integer
            // cast to DevicePowerMode.
            switch (id)
            {
                case DevicePowerMode.Active:
                    return "Power is in active mode";
                case DevicePowerMode.Idle:
                    return "Device is operating in idle mode";
                case DevicePowerMode.Sleep:
                    return "Device is in hibernation mode";
                default:
                    throw new Exception("Illegal state");
            }
        }
    }
}
