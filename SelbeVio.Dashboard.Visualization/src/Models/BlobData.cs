/*
 * Holds the properties of one blob as 16-bit values: entry angle, exit angle, width and
 * transparency. Each setter raises a ReactiveUI change notification when the new value differs
 * from the old one.
 */
using ReactiveUI;

namespace SelbeVio.Dashboard.Visualization.Models
{
    public class BlobData : ReactiveObject
    {
        /// <summary>
        /// Leaves all four values at zero until a caller sets them.
        /// </summary>
        public BlobData() : base()
        {
        }

        private short entryAngle;
        public short EntryAngle
        {
            get => entryAngle;
            set => this.RaiseAndSetIfChanged(ref entryAngle, value);
        }

        private short exitAngle;
        public short ExitAngle
        {
            get => exitAngle;
            set => this.RaiseAndSetIfChanged(ref exitAngle, value);
        }

        private short blobWidth;
        public short BlobWidth
        {
            get => blobWidth;
            set => this.RaiseAndSetIfChanged(ref blobWidth, value);
        }

        private short transparency;
        public short Transparency
        {
            get => transparency;
            set => this.RaiseAndSetIfChanged(ref transparency, value);
        }
    }
}
