using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace SelbeVio
{
	/// <summary>
	/// A collection of SelbeVio utility method
	/// </summary>
	public static class SelbeVioUtil
	{
		/// <summary>
		/// Normalises a product name to its media id. "SDW-MODLCD-MXL-XX-S0-G1-EN2" has 27
		/// characters, so the first 11 characters after removing hyphens ("SDWMODLCDMX") are
		/// followed by characters 21 and 22 of the hyphenated name ("G1"), giving "SDWMODLCDMXG1".
		/// </summary>
		public static string GetMediaName(string productName)
		{
			// The INTERKIT check runs before the slave suffix is removed and is case-sensitive,
			// unlike the "-SLAVE" search.
			if (productName.Contains("INTERKIT")) return "MTINTERKIT";
			// check if it is a slave display name, if so convert it to master
			int pos = productName.IndexOf("-SLAVE", StringComparison.OrdinalIgnoreCase);
			// Everything from the first "-SLAVE" on is dropped, so a slave name maps to the same
			// media id as its master.
			if (pos >= 0) productName = productName.Remove(pos);
			// Names of 13 characters or fewer are returned unchanged, hyphens included.
			if (productName.Length <= 13) return productName;
			// At least 11 non-hyphen characters are required, because Substring throws otherwise.
			string result = productName.Replace("-", "").Substring(0, 11);
			// if it's at least 27 characters long then include sensor serial number
			if (productName.Length >= 27)
			{
				// Indices 21 and 22 are read from the hyphenated name, not from the compacted one.
				result += productName[21];
				result += productName[22];
			}
			return result;
		}
		public static bool IsMediaMatch(string name1, string name2)
		{
			string id1 = GetMediaName(name1);
			string id2 = GetMediaName(name2);
			// Both sides are normalised first, so a slave product and its master, or two names
			// differing only in case, compare equal.
			return string.Equals(id1, id2, StringComparison.InvariantCultureIgnoreCase);
		}
		/// <summary>
		/// Rebuilds a product name from a media id. Ids shorter than 11 characters, or that already
		/// contain hyphens, give an empty string. "SDW238W1M4LG0" gives
		/// "SDW-238W1-M4L-XXX-S0-G0-EN1".
		/// </summary>
		public static string GetProductName(this string mediaName)
		{
			if (mediaName.Length < 11 || mediaName.Contains("-"))
				return string.Empty;
			if (mediaName.Contains("INTERKIT"))
				return "MT-INTERKIT TS";
			if (mediaName.Contains("MODLCD"))
				return "SDW-MODLCD-MXL-XX-S0-G1-EN2";
			// The id is split 3-5-3, taking characters 0-2, 3-7 and 8-10.
			string result = mediaName.Substring(0, 3);
			result += "-";
			result += mediaName.Substring(3, 5);
			result += "-";
			result += mediaName.Substring(8, 3);
			result += "-XXX-";
			// An 11-character id has no sensor part, so the placeholder "XX-PRD" ends the name.
			if (mediaName.Length == 11)
				result += "XX-PRD";
			else if (mediaName.Length >= 13)
				switch (mediaName)
				{
					// These exact ids get "-EN1" and the next group gets "-EN2". Any other id of
					// 13 or more characters ends in "-PRD". Characters 11 and 12 are always taken
					// as the sensor part.
					case "SDW238W1M4LG0":
					case "SDW315W1M6LG0":
					case "SDW217W1M6LG0":
					case "SDW217W1M6LG1":
						result += "S0-";
						result += mediaName[11];
						result += mediaName[12];
						result += "-EN1";
						break;
					case "SDW874W1M8LG1":
					case "SDW989W1M8LG1":
					case "SDW992W3MCLG1":
						result += "S0-";
						result += mediaName[11];
						result += mediaName[12];
						result += "-EN2";
						break;
					default:
						result += "S0-";
						result += mediaName[11];
						result += mediaName[12];
						result += "-PRD";
						break;
				}
			return result;
		}
	}

	/// <summary>
	/// A helper class to work with SelbeVio version numbers
	/// </summary>
	/// <remarks>
	/// This class support only two level version numbering discipline: major.minor
	/// a version of 0.00 or less is considered undefined
	/// </remarks>
	[Serializable()]
	public class SelbeVioVersion : BindableObject, IComparable<SelbeVioVersion>, IComparable,
		IEquatable<SelbeVioVersion>, ICloneable
	{
		#region Fields
		/// <summary>
		/// The combined number, 100 * major + minor, drives comparison, equality and hashing, and
		/// major and minor are kept in step with it. Version 2.05 is stored as 205.
		/// </summary>
		private bool isUndefined = false;
		private int major = 0;
		private int minor = 0;
		private int number = 0;
		#endregion

		#region Constructors
		/// <summary>
		/// Default SelbeVio's version control constructor
		/// </summary>
		public SelbeVioVersion() : this(0)
		{
		}
		/// <summary>
		/// SelbeVio's version control constructor
		/// </summary>
		/// <param name="number"></param>
		public SelbeVioVersion(int number)
		{
			// Splitting by 100 turns 205 into major 2 and minor 5. Numbers of 0 or below are
			// undefined.
			this.number = number;
			this.major = BuildMajor(number);
			this.minor = BuildMinor(number);
			isUndefined = BuildUndefinedFlag(this.number);
		}
		/// <summary>
		/// SelbeVio's version control constructor
		/// </summary>
		/// <param name="major"></param>
		/// <param name="minor"></param>
		public SelbeVioVersion(int major, int minor)
		{
			this.major = major;
			this.minor = minor;
			this.number = BuildNumber(major, minor);
			this.isUndefined = BuildUndefinedFlag(this.number);
		}
		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="src"></param>
		public SelbeVioVersion(SelbeVioVersion src) : this(src != null ? src.Number : 0)
		{
		}
		/// <summary>
		/// SelbeVio's version control constructor
		/// </summary>
		/// <param name="version"></param>
		public SelbeVioVersion(double version) : this(BuildNumber(version))
		{
		}
		/// <summary>
		/// SelbeVio' version control constructor
		/// </summary>
		/// <param name="version"></param>
		public SelbeVioVersion(string version) : this(BuildNumber(version))
		{
		}
		#endregion

		#region Properties
		/// <summary>
		/// Defines validity of the version object
		/// </summary>
		[XmlIgnore]
		public bool IsUndefined { get { return isUndefined; } }
		/// <summary>
		/// Obtains the major number
		/// </summary>
		[XmlAttribute]
		public int Major
		{
			get { return this.major; }
			set
			{
				// Number and IsUndefined are recomputed, with change notifications, only when
				// SetPropertyValue reports that Major actually changed. XmlSerializer sets Major
				// and Minor, which rebuilds Number on load.
				if (this.SetPropertyValue<int>(ref this.major, value, "Major"))
				{
					this.SetPropertyValue(ref this.number, BuildNumber(this.major, this.minor), "Number");
					this.SetPropertyValue(ref this.isUndefined, BuildUndefinedFlag(this.number), "IsUndefined");
				}
			}
		}
		/// <summary>
		/// Obtains the minor number
		/// </summary>
		[XmlAttribute]
		public int Minor
		{
			get { return this.minor; }
			set
			{
				if (this.SetPropertyValue<int>(ref this.minor, value, "Minor"))
				{
					this.SetPropertyValue(ref this.number, BuildNumber(this.major, this.minor), "Number");
					this.SetPropertyValue(ref this.isUndefined, BuildUndefinedFlag(this.number), "IsUndefined");
				}
			}
		}
		/// <summary>
		/// Obtains the number representation
		/// </summary>
		[XmlIgnore]
		public int Number
		{
			get { return this.number; }
			set
			{
				// Setting Number re-derives Major and Minor, so all three stay consistent.
				if (this.SetPropertyValue<int>(ref this.number, value, "Number"))
				{
					this.SetPropertyValue(ref this.major, BuildMajor(this.number), "Major");
					this.SetPropertyValue(ref this.minor, BuildMinor(this.number), "Minor");
					this.SetPropertyValue(ref this.isUndefined, BuildUndefinedFlag(this.number), "IsUndefined");
				}
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Clears version number making version undefined
		/// </summary>
		public void Clear()
		{
			// The fields are set directly, so no property-change notifications are raised for a
			// cleared version.
			this.number = 0;
			this.major = 0;
			this.minor = 0;
			this.isUndefined = BuildUndefinedFlag(this.number);
		}
		/// <summary>
		/// Implements IComparable.CompareTo method
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		public int CompareTo(SelbeVioVersion other)
		{
			// A null version sorts before every non-null one, and ordering uses only the combined
			// number.
			if ((object)other == null) return 1;
			return this.number.CompareTo(other.number);
		}
		/// <summary>
		/// Implements IComparable.CompareTo method
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public int CompareTo(object obj)
		{
			if (obj == null) return 1;
			if (obj is SelbeVioVersion) return CompareTo((SelbeVioVersion)obj);
			// Any argument that is not a version throws instead of comparing.
			throw new InvalidCastException("obj");
		}
		/// <summary>
		/// Implements IEquatable.Equals method
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		public bool Equals(SelbeVioVersion other)
		{
			if ((object)other == null) return false;
			// Equality, like the hash code, uses only the combined number. So 2.05 built from a
			// string, a double or its parts compares equal.
			return number.Equals(other.number);
		}
		/// <summary>
		/// Overrides Equals() method
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			if (obj == null) return false;
			else return obj is SelbeVioVersion && Equals((SelbeVioVersion)obj);
		}
		/// <summary>
		/// Overrides ToString() method
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// Number 0 prints as an empty string. Minor is padded to two digits, so 205 prints as
			// "2.05".
			return number == 0 ? string.Empty : string.Format("{0}.{1:D2}", major, minor);
		}
		/// <summary>
		/// Overrides GetHashCode method
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			return number.GetHashCode();
		}
		/// <summary>
		/// Implements ICloneable.Clone() method
		/// </summary>
		/// <returns></returns>
		public SelbeVioVersion Clone()
		{
			return new SelbeVioVersion(this);
		}
		object ICloneable.Clone()
		{
			return Clone();
		}
		/// <summary>
		/// Tries to parse the version string
		/// </summary>
		/// <param name="version"></param>
		/// <param name="output"></param>
		/// <returns></returns>
		public static bool TryParse(string version, out SelbeVioVersion output)
		{
			int maj, min;
			// Null or blank input succeeds with an undefined 0.00 version. More than one '.', a
			// non-integer part or a minor of 100 or more fails and leaves output null.
			if (TryParseInternal(version, out maj, out min))
			{
				output = new SelbeVioVersion(maj, min);
				return true;
			}
			output = null;
			return false;
		}
		/// <summary>
		/// Returns string representation of the version suitable form URL encoding
		/// </summary>
		/// <returns></returns>
		public string ToQueryString()
		{
			// Both parts are padded to two digits, so 2.05 gives "02_05".
			return string.Format("{0:D2}_{1:D2}", major, minor);
		}
		/// <summary>
		/// Returns self representation as double value
		/// </summary>
		/// <returns></returns>
		public double AsDouble()
		{
			// Invariant culture makes the '.' parse regardless of system settings, so 2.05 gives
			// 2.05.
			return double.Parse(string.Format("{0}.{1:D2}", major, minor), System.Globalization.CultureInfo.InvariantCulture);
		}
		#endregion

		#region Operators
		/// <summary>
		/// Overrides equality operator.
		/// </summary>
		/// <param name="v1"></param>
		/// <param name="v2"></param>
		/// <returns></returns>
		public static bool operator ==(SelbeVioVersion v1, SelbeVioVersion v2)
		{
			// Null is treated as the smallest value: null equals null, null < any non-null, null
			// <= anything, and null >= only null. This matches CompareTo, which puts any version
			// above null.
			if ((object)v1 == null) return (object)v2 == null;
			return v1.Equals(v2);
		}
		/// <summary>
		/// Overrides inequality operator.
		/// </summary>
		/// <param name="v1"></param>
		/// <param name="v2"></param>
		/// <returns></returns>
		public static bool operator !=(SelbeVioVersion v1, SelbeVioVersion v2)
		{
			if ((object)v1 == null) return (object)v2 != null;
			return !v1.Equals(v2);
		}
		/// <summary>
		/// Overrides less-than operator.
		/// </summary>
		/// <param name="v1"></param>
		/// <param name="v2"></param>
		/// <returns></returns>
		public static bool operator <(SelbeVioVersion v1, SelbeVioVersion v2)
		{
			if ((object)v1 == null) return (object)v2 != null;
			return v1.CompareTo(v2) < 0;
		}
		/// <summary>
		/// Overrides less-than-or-equal to operator.
		/// </summary>
		/// <param name="v1"></param>
		/// <param name="v2"></param>
		/// <returns></returns>
		public static bool operator <=(SelbeVioVersion v1, SelbeVioVersion v2)
		{
			if ((object)v1 == null) return true;
			return v1.CompareTo(v2) <= 0;
		}
		/// <summary>
		/// Overrides greater-than operator.
		/// </summary>
		/// <param name="v1"></param>
		/// <param name="v2"></param>
		/// <returns></returns>
		public static bool operator >(SelbeVioVersion v1, SelbeVioVersion v2)
		{
			if ((object)v1 == null) return false;
			return v1.CompareTo(v2) > 0;
		}
		/// <summary>
		/// Overrides greater-than or equal to operator.
		/// </summary>
		/// <param name="v1"></param>
		/// <param name="v2"></param>
		/// <returns></returns>
		public static bool operator >=(SelbeVioVersion v1, SelbeVioVersion v2)
		{
			if ((object)v1 == null) return (object)v2 == null;
			return v1.CompareTo(v2) >= 0;
		}
		#endregion

		#region Utilities
		/// <summary>
		/// Returns version previous to version
		/// </summary>
		/// <returns></returns>
		public SelbeVioVersion Prev()
		{
			// Stepping back across a major wraps to .99, so 3.00 gives 2.99, while 0.00 stays
			// 0.00.
			if (minor > 0) return new SelbeVioVersion(major, minor - 1);
			if (major > 0) return new SelbeVioVersion(major - 1, 99);
			return new SelbeVioVersion(0, 0);
		}
		/// <summary>
		/// Returns version next to this version
		/// </summary>
		/// <returns></returns>
		public SelbeVioVersion Next()
		{
			// Stepping forward past .99 wraps to the next major, so 2.99 gives 3.00.
			if (minor < 99) return new SelbeVioVersion(major, minor + 1);
			return new SelbeVioVersion(major + 1, 0);
		}
		private static bool TryParseInternal(string version, out int major, out int minor)
		{
			major = 0;
			minor = 0;
			// Blank input counts as a valid 0.00 rather than a failure.
			if (string.IsNullOrWhiteSpace(version)) return true;
			string[] versions = version.Split(new char[] { '.' });
			// "1.2.3" is rejected, while "2" alone parses as 2.00.
			if (versions.Length > 2) return false;
			if (!int.TryParse(versions[0], out major)) return false;
			if (versions.Length > 1)
			{
				if (!int.TryParse(versions[1], out minor)) return false;
				// A minor of 100 or more would spill into the major digits of the combined number,
				// so it is rejected.
				if (minor >= 100) return false;
			}
			return true;
		}
		private static int BuildMajor(int number)
		{
			return number / 100;
		}
		private static int BuildMinor(int number)
		{
			return number % 100;
		}
		/// <summary>
		/// The double is rounded to two decimals with a fixed en-US culture so the separator is
		/// always '.'. So 2.5 becomes "2.50", i.e. 250, whereas the string "2.5" parses to minor 5,
		/// i.e. 205.
		/// </summary>
		private static int BuildNumber(double version)
		{
			// Turn version string to a number
			// Guard our minor number against >= 100
			// Notes: to avoid culture issues, we have to use a fixed culture explicitly
			return BuildNumber(version.ToString("0.00", new System.Globalization.CultureInfo("en-US")));
		}
		private static int BuildNumber(string version)
		{
			int ma, mi;
			// Turn version string to a number
			// Guard our minor number against >= 100
			if (TryParseInternal(version, out ma, out mi)) return BuildNumber(ma, mi);
			// Unparseable text yields 0, which makes the version undefined instead of throwing.
			return 0;
		}
		private static int BuildNumber(int major, int minor)
		{
			// minor % 100 keeps the minor within the two low decimal digits, so (2, 5) gives 205.
			return 100 * major + (minor % 100);
		}
		private static bool BuildUndefinedFlag(int number)
		{
			// Zero and negative numbers both count as undefined.
			return number <= 0;
		}
		#endregion
	}
}
