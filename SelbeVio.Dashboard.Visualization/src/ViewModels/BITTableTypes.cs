namespace SelbeVio.Dashboard.Visualization.ViewModels
{
    /// <summary>
    /// Rows of the BIT packet information table, in the order BITControlPanelViewModel adds them.
    /// </summary>
    public enum BITPacketInformationTableTypes
    {
        opticalRange,
        ledScore,
        sensorScore,
        sensorLinearity,
        ledStuckOn,
        sensorNoise,
        exceptions,
        crc,
    }

    /// <summary>
    /// Rows of the BIT summary table, in the order BITControlPanelViewModel adds them.
    /// </summary>
    public enum BITSummaryTableTypes
    {
        cbit,
        pbit,
        ibit,
    }
}
