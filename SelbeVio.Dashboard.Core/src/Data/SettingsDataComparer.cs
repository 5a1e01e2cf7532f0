using System;
using System.Collections;
using System.Linq;
using System.Reflection;

namespace SelbeVio.Data
{
    /// <summary>
    /// Compares two device data reports (e.g. CalibrationData read from a device and the one
    /// built from its defaults) by the values of their public fields and properties, and lists
    /// by their items.
    /// </summary>
    public static class SettingsDataComparer
    {
        /// <summary>
        /// The largest difference of two fractional values taken as equal.
        /// </summary>
        public const double Tolerance = 0.01;

        public static bool DataEquals(object a, object b)
        {
            // A settings file keeps no difference between a missing list and an empty one.
            if (a == null || b == null)
                return (a ?? b) == null || (a ?? b) is IEnumerable items && !(items is string) && !items.Cast<object>().Any();

            var type = a.GetType();
            if (type != b.GetType())
                return false;

            // The device keeps fractional values in fixed point (e.g. mask edges in 1/65535 of
            // the screen), so a value read back may differ from the one written in its last digits.
            if (type == typeof(double) || type == typeof(float))
                return Math.Abs(Convert.ToDouble(a) - Convert.ToDouble(b)) < Tolerance;

            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal))
                return Equals(a, b);

            // Lists compare item by item.
            if (a is IEnumerable listA && b is IEnumerable listB)
            {
                var itemsA = listA.Cast<object>().ToList();
                var itemsB = listB.Cast<object>().ToList();
                return itemsA.Count == itemsB.Count && itemsA.Zip(itemsB, DataEquals).All(equal => equal);
            }

            var fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance);
            var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0);

            return fields.All(f => DataEquals(f.GetValue(a), f.GetValue(b)))
                && properties.All(p => DataEquals(p.GetValue(a), p.GetValue(b)));
        }
    }
}
