using System.Collections.Generic;

namespace SelbeVio
{
    /// <summary>
    /// A list of multiple SelbeVio touches representing a single frame of touch.
    /// </summary>
    public class SelbeVioTouchFrame : List<SelbeVioTouch>
    {
        /// <summary>
        /// Creates an empty list of SelbeVio touches.
        /// </summary>
        public SelbeVioTouchFrame()
        {

        }

        /// <summary>
        /// Creates a list of SelbeVio touches from a collection of SelbeVio touches.
        /// </summary>
        /// <param name="collection">Collection to add the selbevio touches from.</param>
        public SelbeVioTouchFrame(IEnumerable<SelbeVioTouch> collection)
            : base(collection)
        {

        }

        /// <summary>
        /// Creates a new SelbeVioTouch Frame with no references to the data in the actual touch frame.
        /// </summary>
        /// <returns>SelbeVioTouchFrame.</returns>
        public SelbeVioTouchFrame Clone()
        {
            // Each touch is cloned, so changes to the copy never reach this frame's touches. A
            // null entry throws here.
            var frame = new SelbeVioTouchFrame();
            foreach (var touch in this)
            {
                frame.Add(touch.Clone());
            }
            return frame;
        }
    }
}
