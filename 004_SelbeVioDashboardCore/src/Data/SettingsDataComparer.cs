using System.Linq;
using System.Reflection;

namespace SelbeVio.Data
{
    /// <summary>
    /// Compares two device data reports (e.g. CalibrationData read from a device and the one
    /// built from its defaults) by the values of their public fields and properties.
    /// </summary>
    public static class SettingsDataComparer
    {
        public static bool DataEquals(object a, object b)
        {
            if (a == null || b == null)
                return a == null && b == null;

            var type = a.GetType();
            if (type != b.GetType())
                return false;

            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal))
                return Equals(a, b);

            var fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance);
            var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0);

            return fields.All(f => DataEquals(f.GetValue(a), f.GetValue(b)))
                && properties.All(p => DataEquals(p.GetValue(a), p.GetValue(b)));
        }
    }
}
