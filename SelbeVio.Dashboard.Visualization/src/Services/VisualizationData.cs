using System.Collections.Generic;
using SelbeVio.Dashboard.Visualization.Models;
using SelbeVio.Models;

namespace SelbeVio.Dashboard.Visualization.Services
{
    /// <summary>
    /// One buffered frame: everything the device reported under one sync id (or, while a log is
    /// parsed, under one tick). Saved and loaded as JSON with the rest of the buffer.
    /// </summary>
    public class VisualizationData
    {
        public SelbeVioAngleJsonObject Angles { get; set; }

        /// <summary>
        /// Keyed by touch id. Starts empty, so a frame without touches has no entries.
        /// </summary>
        public Dictionary<int, SelbeVioTouch> Touches { get; set; } = new Dictionary<int, SelbeVioTouch>();

        /// <summary>
        /// Keyed by sensor id. Starts empty; deltas of every sensor for the frame collect here.
        /// </summary>
        public Dictionary<int, SelbeVioLedDelta> LedDelta { get; set; } = new Dictionary<int, SelbeVioLedDelta>();

        /// <summary>
        /// Keyed by shape id.
        /// </summary>
        public Dictionary<int, SelbeVioShape> Shapes { get; set; }

        public BITOpticalRangeData BITOpticalRange { get; set; }

        public BITLEDScoreData BITLEDScore { get; set; }

        public BITSensorScoreData BITSensorScore { get; set; }

        public BITSensorLinearityData BITSensorLinearity { get; set; }

        public BITLEDStuckOnData BITLEDStuckOn { get; set; }

        public BITSensorNoiseData BITSensorNoise { get; set; }

        public BITExceptionData BITException { get; set; }

        public BITCRCData BITCRC { get; set; }
    }
}
