namespace SelbeVio
{
    /// <summary>
    /// A SelbeVio touch.
    /// </summary>
    public class SelbeVioTouch
    {
        /// <summary>
        /// Gets or sets the Mode.
        /// </summary>
        public StylusMode Mode { get; set; }

        /// <summary>
        /// Gets or sets the Type.
        /// </summary>
        public TouchType Type { get; set; }

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the X position.
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// Gets or sets the Y position.
        /// </summary>
        public double Y { get; set; }

        /// <summary>
        /// Gets or sets the width.
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// Gets or sets the TouchState.
        /// </summary>
        public TouchState State { get; set; }

        /// <summary>
        /// Gets or sets the hover.
        /// </summary>
        public bool Hover { get; set; }

        public int SyncId { get; set; }

        public int Debug1 { get; set; }

        public int Debug2 { get; set; }

        public long Tick { get; set; }

        public int RawWidth { get; set; }
        public int RawX { get; set; }
        public int RawY { get; set; }

        /// <summary>
        /// Returns a copy with no other references.
        /// </summary>
        /// <returns>SelbeVioTouch.</returns>
        public SelbeVioTouch Clone()
        {
            // Copies all sixteen properties one by one. A property added to this class must be
            // added here too, or clones will lose it.
            return new SelbeVioTouch()
            {
                Id = this.Id,
                X = this.X,
                Y = this.Y,
                Width = this.Width,
                Height = this.Height,
                State = this.State,
                Mode = this.Mode,
                Type = this.Type,
                Hover = this.Hover,
                SyncId = SyncId,
                Debug1 = Debug1,
                Debug2 = Debug2,
                Tick = Tick,
                RawWidth = RawWidth,
                RawX = RawX,
                RawY = RawY
            };
        }

        /// <summary>
        /// Gets a string representation of this touch.
        /// </summary>
        /// <returns>A string representation of the touch.</returns>
        public override string ToString()
        {
            // Only Id, Mode, Type, position and State are printed. X and Y follow the current
            // culture, so with a comma decimal separator 1.5,2.5 prints as 1,5,2,5.
            return string.Format("Touch: {0} Mode:{1}, Type:{2}, Position: {3},{4} State:{5}", Id, Mode, Type, X, Y, State);
        }
    }
}
