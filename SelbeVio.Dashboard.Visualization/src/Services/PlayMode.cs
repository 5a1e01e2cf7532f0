/*
 * Defines byte-sized playback modes, where None is the default value 0.
 */
using SelbeVio.Dashboard.Diagnostics;
using SelbeVio.Dashboard.Visualization.Models;
using SelbeVio.Dashboard.Visualization.ViewModels;
using System;
using System.IO;
using System.Reactive.Linq;

namespace SelbeVio.Dashboard.Visualization.Services
{
    public enum PlayMode : byte
    {
        None,
        Live,
        Buffer,
        File,
        AnglePlayback,
        LEDPlayback,
        PlaybackPaused,
        /// <summary>
        /// FollowLog is an alias of Live, so both names share value 1 and compare equal.
        /// </summary>
        FollowLog = Live,
    };
}
