/*
 * Holds the observable state of one drawn blob that belongs to a parent id, so bound views refresh
 * whenever ReactiveUI's RaiseAndSetIfChanged reports a changed value. The constructor fixes the
 * ids, seeds three vertices at the origin and takes the blob's colour from the shared palette.
 * After that, UpdateVisualBlobColour switches the displayed colour between that colour and a fixed
 * grey. Disposal releases a CompositeDisposable through the standard dispose pattern.
 */
using ReactiveUI;
using SelbeVio.Dashboard.Visualization.Helpers;
using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Media;

namespace SelbeVio.Dashboard.Visualization.ViewModels
{
    public class BlobViewModel : ReactiveObject, IDisposable
    {
        #region Private Properties

        private readonly Color brushColour;

        /// <summary>
        /// This fixed grey replaces the palette colour while the blob is marked persistent.
        /// </summary>
        private readonly Color persistantBrushColour = Color.FromRgb(190, 190, 190);

        #endregion

        #region Public Properties

        /// <summary>
        /// These are plain fields, so assigning them raises no change notification, unlike the
        /// properties below.
        /// </summary>
        public Point TempEntry = new Point();

        public Point TempExit = new Point();

        public double TempTransparency = new double();

        #endregion Public Properties

        #region ViewModel Prop

        private int parentId;

        /// <summary>
        /// Each setter raises PropertyChanged only when the new value differs from the stored one.
        /// </summary>
        public int ParentId
        {
            get => parentId;
            set => this.RaiseAndSetIfChanged(ref parentId, value);
        }

        private int blobId;

        public int BlobId
        {
            get => blobId;
            set => this.RaiseAndSetIfChanged(ref blobId, value);
        }

        private double blobTransprency;

        public double BlobTransprency
        {
            get => blobTransprency;
            set => this.RaiseAndSetIfChanged(ref blobTransprency, value);
        }

        private int blobEntryAngle;

        public int BlobEntryAngle
        {
            get => blobEntryAngle;
            set => this.RaiseAndSetIfChanged(ref blobEntryAngle, value);
        }

        private int blobExitAngle;

        public int BlobExitAngle
        {
            get => blobExitAngle;
            set => this.RaiseAndSetIfChanged(ref blobExitAngle, value);
        }

        private bool blobEntryValid;

        public bool BlobEntryValid
        {
            get => blobEntryValid;
            set => this.RaiseAndSetIfChanged(ref blobEntryValid, value);
        }

        private bool blobExitValid;

        public bool BlobExitValid
        {
            get => blobExitValid;
            set => this.RaiseAndSetIfChanged(ref blobExitValid, value);
        }

        private bool blobVisible;

        public bool BlobVisible
        {
            get => blobVisible;
            set => this.RaiseAndSetIfChanged(ref blobVisible, value);
        }

        private ReactiveList<Point> blobVerticesInPixels;

        public ReactiveList<Point> BlobVerticesInPixels
        {
            get => blobVerticesInPixels;
            set => this.RaiseAndSetIfChanged(ref blobVerticesInPixels, value);
        }

        private double blobVisualTransparency;

        public double BlobVisualTransparency
        {
            get => blobVisualTransparency;
            set => this.RaiseAndSetIfChanged(ref blobVisualTransparency, value);
        }

        private Color blobVisualColor;

        public Color BlobVisualColor
        {
            get => blobVisualColor;
            set => this.RaiseAndSetIfChanged(ref blobVisualColor, value);
        }

        #endregion ViewModel Prop

        #region Destructor

        private bool disposed;

        private CompositeDisposable disposables = new CompositeDisposable();

        /// <summary>
        /// The disposed flag makes repeated calls do nothing. The disposables are released only on
        /// the Dispose() path, because the finalizer path passes false.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    disposables.Dispose();
                }

                disposed = true;
            }
        }

        ~BlobViewModel() => Dispose(false);

        public void Dispose()
        {
            Dispose(true);
            // Disposal has already run, so the finalizer is skipped.
            GC.SuppressFinalize(this);
        }

        #endregion Destructor

        public BlobViewModel(int parentSensorId, int id)
        {
            #region blobProp

            // Assigning the backing fields directly sets the ids without raising change
            // notifications during construction.
            blobId = id;

            parentId = parentSensorId;

            blobVerticesInPixels = new ReactiveList<Point>();

            // The vertex list starts with three points at the origin.
            for (int i = 0; i < 3; i++)
            {
                blobVerticesInPixels.Add(new Point(0, 0));
            }

            #region Colour

            // Looks up the brush for ParentId in the shared palette. Its colour becomes the blob's
            // own colour for the life of this object.
            ColourScheme.ColourPalette.TryGetValue(ParentId, out var TargetBrush);

            brushColour = TargetBrush.Color;

            // This assignment goes through the property setter, so it also raises a change
            // notification.
            BlobVisualColor = brushColour;

            #endregion Colour

            #endregion blobProp
        }

        /// <summary>
        /// Passing true shows the grey. Passing false restores the palette colour captured in the
        /// constructor.
        /// </summary>
        public void UpdateVisualBlobColour(bool isPeristantBlob)
        {
            if (isPeristantBlob)
                BlobVisualColor = persistantBrushColour;
            else
                BlobVisualColor = brushColour;
        }
    }
}
