using System;
using ReactiveUI;

namespace SelbeVio.Dashboard.Core.Models
{
    /// <summary>
    /// The touch position transform that follows the matrix: a gain and an offset on each axis.
    /// Each value may be given a check that every new value passes through before it is stored.
    /// </summary>
    public class ReactiveAltTransform : ReactiveObject
    {
        private readonly Func<float, float> checkOffsetX;
        private readonly Func<float, float> checkOffsetY;
        private readonly Func<float, float> checkGainX;
        private readonly Func<float, float> checkGainY;

        private float offsetX;
        private float offsetY;
        private float gainX;
        private float gainY;

        /// <summary>
        /// The identity: gains of 1 and offsets of 0.
        /// </summary>
        public ReactiveAltTransform() : this(0, 0, 1, 1)
        {
        }

        public ReactiveAltTransform(float offsetX, float offsetY, float gainX, float gainY)
            : this(offsetX, offsetY, gainX, gainY, null, null, null, null)
        {
        }

        public ReactiveAltTransform(float offsetX, float offsetY, float gainX, float gainY,
            Func<float, float> checkOffsetX, Func<float, float> checkOffsetY, Func<float, float> checkGainX, Func<float, float> checkGainY)
        {
            this.offsetX = offsetX;
            this.offsetY = offsetY;
            this.gainX = gainX;
            this.gainY = gainY;
            this.checkOffsetX = checkOffsetX;
            this.checkOffsetY = checkOffsetY;
            this.checkGainX = checkGainX;
            this.checkGainY = checkGainY;
        }

        public float OffsetX
        {
            get => offsetX;
            set => this.RaiseAndSetIfChanged(ref offsetX, checkOffsetX != null ? checkOffsetX(value) : value);
        }

        public float OffsetY
        {
            get => offsetY;
            set => this.RaiseAndSetIfChanged(ref offsetY, checkOffsetY != null ? checkOffsetY(value) : value);
        }

        public float GainX
        {
            get => gainX;
            set => this.RaiseAndSetIfChanged(ref gainX, checkGainX != null ? checkGainX(value) : value);
        }

        public float GainY
        {
            get => gainY;
            set => this.RaiseAndSetIfChanged(ref gainY, checkGainY != null ? checkGainY(value) : value);
        }
    }
}
