namespace SelbeVio
{
    /// <summary>
    /// How one LED rates: from the geometry (Good, Overlap, collisions, too close or far, occluded,
    /// hidden, not enabled, disabled), from its live reading against the configured limits and
    /// visibility (the Led... members, Masked, ConfigMismatch, NotConfigured), or from a
    /// visibility test reading (the ...Value members).
    /// </summary>
    public enum LedVisibilityStatus
    {
        Good,
        Overlap,
        CollisionX,
        CollisionY,
        CollisionZ,
        TooClose,
        TooFar,
        NotEnabled,
        Disabled,
        Occluded,
        Hidden,
        NotConfigured,
        ConfigMismatch,
        Masked,
        LedOnVisibleOn,
        LedOnVisibleOff,
        LedOffVisibleOn,
        LedOffVisibleOff,
        LedOffVisibleErrorX,
        LedLessThanMin,
        LedGreaterThanMax,
        UninitializedValue,
        NonValidatedValue,
        InvalidValue,
        IgnoredValue,
        VisibleValue,
        InvisibleValue,
        GroupInvisibleValue,
        VisibleOverLimitsValue,
        InvisibleOverLimitsValue,
        LessValue,
        GreatherValue,
    }
}
