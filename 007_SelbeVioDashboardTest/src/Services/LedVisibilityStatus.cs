namespace SelbeVio.Dashboard.Test.Services
{
    /// <summary>
    ///     How the visibility test rates one LED as seen by one camera.
    /// </summary>
    public enum LedVisibilityStatus
    {
        /// <summary>
        ///     Not rated yet.
        /// </summary>
        UninitializedValue,

        /// <summary>
        ///     The camera sees the LED.
        /// </summary>
        VisibleValue,

        /// <summary>
        ///     The camera does not see the LED.
        /// </summary>
        InvisibleValue,

        /// <summary>
        ///     No camera of any sensor bar sees the LED.
        /// </summary>
        GroupInvisibleValue,

        /// <summary>
        ///     The device reported no value (32767).
        /// </summary>
        InvalidValue,

        /// <summary>
        ///     Limits are to be used, but there is no limit file to check against.
        /// </summary>
        NonValidatedValue,

        /// <summary>
        ///     The LED is left out of the rating.
        /// </summary>
        IgnoredValue,

        /// <summary>
        ///     The value is below the minimum of the limit file.
        /// </summary>
        LessValue,

        /// <summary>
        ///     The value is above the maximum of the limit file.
        /// </summary>
        GreatherValue,

        /// <summary>
        ///     Within the limits and seen by the camera.
        /// </summary>
        VisibleOverLimitsValue,

        /// <summary>
        ///     Within the limits, but the camera does not see the LED the limit file expects it to see.
        /// </summary>
        InvisibleOverLimitsValue
    }
}
