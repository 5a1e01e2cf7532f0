/*
 * Holds the nine cells of a 3 × 3 transform as change-notifying properties. Each setter raises a
 * change only when the new value differs from the stored one.
 */
using ReactiveUI;

namespace SelbeVio.Dashboard.Core.Models
{
    /// <summary>
    /// The 3 × 3 touch transform matrix, row by row (M11 is row 1, column 1).
    /// </summary>
    public class ReactiveMatrix : ReactiveObject
    {
        /// <summary>
        /// These initialisers set M11, M22 and M33 to 1 and leave the others at 0, which is what
        /// makes a new matrix the identity. Changing them changes every new matrix, including the
        /// one SelbeVioSettings creates for Transform.
        /// </summary>
        private double m11 = 1, m12, m13;
        private double m21, m22 = 1, m23;
        private double m31, m32, m33 = 1;

        /// <summary>
        /// Starts as the identity.
        /// </summary>
        public ReactiveMatrix()
        {
        }

        public double M11 { get => m11; set => this.RaiseAndSetIfChanged(ref m11, value); }
        public double M12 { get => m12; set => this.RaiseAndSetIfChanged(ref m12, value); }
        public double M13 { get => m13; set => this.RaiseAndSetIfChanged(ref m13, value); }
        public double M21 { get => m21; set => this.RaiseAndSetIfChanged(ref m21, value); }
        public double M22 { get => m22; set => this.RaiseAndSetIfChanged(ref m22, value); }
        public double M23 { get => m23; set => this.RaiseAndSetIfChanged(ref m23, value); }
        public double M31 { get => m31; set => this.RaiseAndSetIfChanged(ref m31, value); }
        public double M32 { get => m32; set => this.RaiseAndSetIfChanged(ref m32, value); }
        public double M33 { get => m33; set => this.RaiseAndSetIfChanged(ref m33, value); }
    }
}
