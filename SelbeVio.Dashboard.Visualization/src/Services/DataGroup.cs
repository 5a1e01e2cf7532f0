namespace SelbeVio.Dashboard.Visualization.Services
{
    /// <summary>
    /// Which field of a VisualizationData frame a report fills; passed as a byte to saveData.
    /// </summary>
    public enum DataGroup : byte
    {
        Angle,
        Led,
        Shape,
        Touches,
        BITOpticalRange,
        BITLEDScore,
        BITSensorScore,
        BITSensorLinearity,
        BITLEDStuckOn,
        BITSensorNoise,
        BITException,
        BITCRC,
    }
}
