using Newtonsoft.Json;
using ReactiveUI;
using System;
using System.Globalization;
using System.Reactive.Disposables;

namespace SelbeVio.Dashboard.Core.Models
{
    /// <summary>
    /// Represents a two-part version number (major.minor), stored as a single integer.
    /// </summary>
    public class ReactiveVersion : ReactiveObject, IComparable<ReactiveVersion>, IComparable, IEquatable<ReactiveVersion>, ICloneable, IDisposable
    {
        #region Private Fields

        /// <summary>
        /// Major, Minor and IsUndefined are never stored on their own; each is derived from number,
        /// and the Major and Minor setters write back through Number.
        /// </summary>
        private ObservableAsPropertyHelper<int> major;
        private ObservableAsPropertyHelper<int> minor;
        private int number;

        private ObservableAsPropertyHelper<bool> isUndefined;

        private bool disposed;

        #endregion Private Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ReactiveVersion"/> class. The number
        /// property will be initialized to (0).
        /// </summary>
        public ReactiveVersion() : this(0)
        {
        }

        /// <summary>
        /// Holds the three derived-property subscriptions so that Dispose can end them together.
        /// </summary>
        CompositeDisposable disposables = new CompositeDisposable();

        public ReactiveVersion(int number)
        {
            // The backing field is set directly, before the subscriptions exist, so construction
            // raises no change notification.
            this.number = number;

            // The seed value comes from the same number, so Major is correct before any
            // notification arrives; the same applies to Minor and IsUndefined below.
            this.WhenAnyValue(v => v.Number, n => BuildMajor(n)).ToProperty(this, v => v.Major, out this.major, BuildMajor(number), false, null)
                .DisposeWith(disposables);

            this.WhenAnyValue(v => v.Number, n => BuildMinor(n)).ToProperty(this, v => v.Minor, out this.minor, BuildMinor(number), false, null)
                .DisposeWith(disposables);

            this.WhenAnyValue(v => v.Number, n => BuildUndefinedFlag(n)).ToProperty(this, v => v.IsUndefined, out this.isUndefined, BuildUndefinedFlag(number), false, null)
                .DisposeWith(disposables);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReactiveVersion"/> class.
        /// </summary>
        /// <param name="major">The major part of the version.</param>
        /// <param name="minor">The minor part of the version.</param>
        public ReactiveVersion(int major, int minor) : this(BuildNumber(major, minor))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReactiveVersion"/> class.
        /// </summary>
        /// <param name="version">The version.</param>
        public ReactiveVersion(double version) : this(BuildNumber(version))
        {
        }

        public ReactiveVersion(string version) : this(BuildNumber(version))
        {
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// The integer part of this version.
        /// </summary>
        /// <value>The major version.</value>
        public int Major
        {
            get
            {
                return this.major.Value;
            }
            set
            {
                // Keeps the current minor part, e.g. 1.05 with Major set to 3 becomes 305.
                this.Number = BuildNumber(value, this.Minor);
            }
        }

        /// <summary>
        /// The decimal place of this version.
        /// </summary>
        /// <value>The minor version.</value>
        public int Minor
        {
            get
            {
                return this.minor.Value;
            }
            set
            {
                // BuildNumber keeps only minor % 100, so nothing carries into Major, e.g. 2.07
                // with Minor set to 105 becomes 205.
                this.Number = BuildNumber(this.Major, value);
            }
        }

        /// <summary>
        /// The whole version number (100 * major + minor).
        /// </summary>
        /// <value>The version number.</value>
        public int Number
        {
            get
            {
                return this.number;
            }
            set
            {
                // A notification is raised only when the value actually changes, and that
                // notification is what refreshes Major, Minor and IsUndefined.
                this.RaiseAndSetIfChanged(ref this.number, value);
            }
        }
        
        /// <summary>
        /// Gets a value indicating whether this version is undefined (0.00).
        /// </summary>
        public bool IsUndefined
        {
            get
            {
                // True for 0 and for any negative number, not only for 0.00.
                return this.isUndefined.Value;
            }
        }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Clears this instance by setting all items in this object to 0.
        /// </summary>
        public void Clear()
        {
            Number = 0;
        }

        /// <summary>
        /// Compares roughly two instances of ReactiveVersion.
        /// </summary>
        /// <param name="other">Another instance of rough version.</param>
        /// <returns>Returns 0 when versions are equal, -1 when this instance of
        /// RoughVersion is less than other, 1 when otherwise.</returns>
        public int CompareTo(ReactiveVersion other)
        {
            // A null argument sorts below every instance.
            if (ReferenceEquals(other, null)) return 1;

            // When the number is built from parts, the minor part stays within 0 to 99, so
            // comparing Number gives the same order as comparing major first and then minor.
            return this.Number.CompareTo(other.Number);
        }

        /// <summary>
        /// Compares roughly two instances of ReactiveVersion.
        /// </summary>
        /// <param name="obj">A boxed instance of <see cref="ReactiveVersion"/>.</param>
        /// <returns>Returns 0 when versions are equal, -1 when this instance of
        /// RoughVersion is less than other, 1 when otherwise.</returns>
        public int CompareTo(object obj)
        {
            if (obj == null) return 1;
            // A non-null argument of any other type throws instead of returning an order.
            if (obj is ReactiveVersion)
                return CompareTo((ReactiveVersion)obj);
            else
                throw new InvalidCastException("obj");
        }

        /// <summary>
        /// Determines whether this instance and another specified <see cref="ReactiveVersion"/>
        /// object have the same value.
        /// </summary>
        /// <param name="other">The <see cref="ReactiveVersion"/> to compare to this instance.</param>
        /// <returns>
        /// true if the <see cref="ReactiveVersion.Number"/> value of value parameter is the same as
        /// the <see cref="ReactiveVersion.Number"/> value of this instance; otherwise, false.
        /// </returns>
        public bool Equals(ReactiveVersion other)
        {
            if (ReferenceEquals(other, null)) return false;

            // Equality uses Number alone, which matches CompareTo and GetHashCode.
            return this.Number.Equals(other.Number);
        }

        /// <summary>
        /// Determines whether this instance and another specified <see cref="object"/>
        /// have the same value.
        /// </summary>
        /// <param name="obj">The <see cref="object"/> to compare to this instance.</param>
        /// <returns>
        /// true if <paramref name="obj"/> is an <see cref="ReactiveVersion"/> and has the same value as
        /// this instance; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (obj is ReactiveVersion)
                return Equals((ReactiveVersion)obj);
            else
                return false;
        }

        /// <summary>
        /// Creates a clone of this instance.
        /// </summary>
        /// <returns>An object that is a clone of this object.
        /// </returns>
        public ReactiveVersion Clone()
        {
            // Only Number is copied; the clone builds its own subscriptions, and changes to either
            // instance do not reach the other.
            return new ReactiveVersion(this.Number);
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        object ICloneable.Clone()
        {
            return this.Clone();
        }

        /// <summary>
        /// Returns the version as "major.minor" with a two-digit minor part, or an empty string when the number is 0.
        /// </summary>
        /// <returns>A <see cref="T:System.String"/> representing this version.
        /// </returns>
        public override string ToString()
        {
            // Formats 305 as "3.05". Zero gives an empty string, which TryParse reads back as 0,
            // so an undefined version round-trips.
            if (this.Number != 0)
                return string.Format("{0}.{1:D2}", this.Major, this.Minor);
            else
                return string.Empty;
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>
        /// A 32-bit signed integer hash code.
        /// </returns>
        public override int GetHashCode()
        {
            // Number can be changed, so an instance whose Number changes while it is a dictionary
            // key or set member can no longer be found there.
            return this.number.GetHashCode();
        }

        /// <summary>
        /// Converts the string representation of a version number to an instance of ReactiveVersion.
        /// Returns a boolean that represents the success of the parse operation.
        /// </summary>
        /// <param name="version">A string that contains a number to convert.</param>
        /// <param name="output">Outputs the result of the parsing operation.</param>
        /// <returns>Returns true if the parse operation was successful; otherwise, it returns false.</returns>
        public static bool TryParse(string version, out ReactiveVersion output)
        {
            int major, minor;

            // Null or blank text also succeeds here and yields an undefined version rather than
            // null.
            if (TryParseInternal(version, out major, out minor))
            {
                output = new ReactiveVersion(major, minor);
                return true;
            }

            // Output is null only when parsing fails.
            output = null;
            return false;
        }

        /// <summary>
        /// Converts the version number to its double-precision floating point form.
        /// </summary>
        public double AsDouble()
        {
            // The minor part is padded to two digits and parsed with the invariant culture, so 305
            // gives 3.05 and 350 gives 3.5 whatever the current culture's decimal separator.
            return Double.Parse(string.Format("{0}.{1:D2}", this.Major, this.Minor), CultureInfo.InvariantCulture);
        }

        #endregion Public Methods

        #region Operators

        /// <summary>
        /// Determines if the version on the left hand is equal to the version on the right hand.
        /// </summary>
        /// <param name="v1">The left hand side of the operator.</param>
        /// <param name="v2">The right hand side of the operator.</param>
        /// <returns>A boolean that represents the result of the equality operation.</returns>
        public static bool operator ==(ReactiveVersion v1, ReactiveVersion v2)
        {
            // ensure v1 is non-null
            if (ReferenceEquals(v1, null)) return ReferenceEquals(v2, null);
            return v1.Equals(v2);
        }

        /// <summary>
        /// Determines if the version on the left hand is not equal to the version on the right hand.
        /// </summary>
        /// <param name="v1">The left hand side of the operator.</param>
        /// <param name="v2">The right hand side of the operator.</param>
        /// <returns>A boolean that represents the result of the inequality operation.</returns>
        public static bool operator !=(ReactiveVersion v1, ReactiveVersion v2)
        {
            // ensure v1 is non-null
            if (ReferenceEquals(v1, null)) return !ReferenceEquals(v2, null);
            return !v1.Equals(v2);
        }

        /// <summary>
        /// Determines if the version on the left hand is less than the version on the right hand.
        /// </summary>
        /// <param name="v1">The left hand side of the operator.</param>
        /// <param name="v2">The right hand side of the operator.</param>
        /// <returns>A boolean that represents the result of the less-than operation.</returns>
        public static bool operator <(ReactiveVersion v1, ReactiveVersion v2)
        {
            // ensure v1 is non-null
            if (ReferenceEquals(v1, null)) return !ReferenceEquals(v2, null);
            // Null is below any non-null version and is not below another null, matching
            // CompareTo.
            return v1.CompareTo(v2) < 0;
        }

        /// <summary>
        /// Determines if the version on the left hand is less than or equal to the version on the right hand.
        /// </summary>
        /// <param name="v1">The left hand side of the operator.</param>
        /// <param name="v2">The right hand side of the operator.</param>
        /// <returns>A boolean that represents the result of the less-than-or-equal to operation.</returns>
        public static bool operator <=(ReactiveVersion v1, ReactiveVersion v2)
        {
            // Null on the left is less than or equal to anything, including another null.
            if (ReferenceEquals(v1, null)) return true;
            return v1.CompareTo(v2) <= 0;
        }

        /// <summary>
        /// Determines if the version on the left hand is greater than the version on the right hand.
        /// </summary>
        /// <param name="v1">The left hand side of the operator.</param>
        /// <param name="v2">The right hand side of the operator.</param>
        /// <returns>A boolean that represents the result of the greater-than operation.</returns>
        public static bool operator >(ReactiveVersion v1, ReactiveVersion v2)
        {
            // ensure v1 is non-null
            if (ReferenceEquals(v1, null)) return false;
            // Null on the left is never greater than anything.
            return v1.CompareTo(v2) > 0;
        }

        /// <summary>
        /// Determines if the version on the left hand is greater than or equal to the version on the right hand.
        /// </summary>
        /// <param name="v1">The left hand side of the operator.</param>
        /// <param name="v2">The right hand side of the operator.</param>
        /// <returns>A boolean that represents the result of the greater-than-or-equal to operation.</returns>
        public static bool operator >=(ReactiveVersion v1, ReactiveVersion v2)
        {
            // ensure v1 is non-null
            if (ReferenceEquals(v1, null)) return ReferenceEquals(v2, null);
            return v1.CompareTo(v2) >= 0;
        }

        #endregion Operators

        #region Private Methods

        /// <summary>
        /// Converts the string representation of a version number to an instance of ReactiveVersion.
        /// Returns a boolean that represents the success of the parse operation.
        /// </summary>
        /// <param name="version">A string that contains a number to convert.</param>
        /// <param name="major">Outputs the major version.</param>
        /// <param name="minor">Outputs the minor version.</param>
        /// <returns>Returns true if the parse operation was successful; otherwise, it returns false.</returns>
        private static bool TryParseInternal(string version, out int major, out int minor)
        {
            major = 0;
            minor = 0;

            // Blank input succeeds with both parts 0.
            if (string.IsNullOrWhiteSpace(version)) return true;

            // The minor digits are read as a whole integer, not as a decimal fraction: "3.5" gives
            // minor 5 (3.05) and "3.50" gives minor 50. A string with no dot gives minor 0.
            string[] parts = version.Split('.');

            // there should only be 1 or 2 whole parts.
            if (parts.Length > 2) return false;

            // try to parse the major version.
            if (!int.TryParse(parts[0], out major)) return false;

            // if there is a minor version,
            if (parts.Length > 1)
            {
                // try to parse the minor version.
                if (!int.TryParse(parts[1], out minor)) return false;

                // the minor version must be less than 100.
                if (minor >= 100) return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the major version given a version number.
        /// </summary>
        /// <param name="number">The version number.</param>
        /// <returns>The major part of the given version number.</returns>
        private static int BuildMajor(int number)
        {
            // Integer division, e.g. 305 gives 3.
            return number / 100;
        }

        /// <summary>
        /// Builds the minor version given a version number.
        /// </summary>
        /// <param name="number">The version number.</param>
        /// <returns>The minor part of the given version number.</returns>
        private static int BuildMinor(int number)
        {
            // For example, 305 gives 5.
            return number % 100;
        }

        /// <summary>
        /// Builds a version number from a double-precision floating point version.
        /// </summary>
        /// <param name="version">The version number to convert.</param>
        /// <returns>An integer representing the version number.</returns>
        private static int BuildNumber(double version)
        {
            return (int)Math.Round(version * 100);
        }

        /// <summary>
        /// Builds a version number from a string-based version number.
        /// </summary>
        /// <param name="version">The version number to convert.</param>
        /// <returns>An integer representing the version number.</returns>
        private static int BuildNumber(string version)
        {
            int major, minor;
            // Unparsable text gives 0, so the string and double constructors produce an undefined
            // version instead of throwing.
            if (TryParseInternal(version, out major, out minor))
                return BuildNumber(major, minor);
            else
                return 0;
        }

        /// <summary>
        /// Builds a version number from two integers.
        /// </summary>
        /// <param name="major">The major version.</param>
        /// <param name="minor">The minor version.</param>
        /// <returns>An integer representing the version number.</returns>
        private static int BuildNumber(int major, int minor)
        {
            // For example, (3, 5) gives 305; because of the modulo, (3, 105) also gives 305.
            return 100 * major + minor % 100;
        }

        /// <summary>
        /// Builds the boolean value representing whether this version number is undefined.
        /// </summary>
        /// <param name="number">The version number.</param>
        private static bool BuildUndefinedFlag(int number)
        {
            return number <= 0;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Ends the derived-property subscriptions; after this, Major, Minor and
                    // IsUndefined keep their last values when Number changes.
                    this.disposables.Dispose();
                }

                // Set even when called without disposing, so any later call does nothing.
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion Private Methods
    }
}
