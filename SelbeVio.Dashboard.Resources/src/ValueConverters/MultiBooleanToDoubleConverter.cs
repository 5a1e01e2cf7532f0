/*
 * Combines several boolean binding values into a double under an "OP|true|false" parameter, where
 * OP is AND, OR or ADD. The parameter is read first, falling back to DefaultParameter when it is
 * absent, is not a string, or is whitespace. The operation and both numbers are parsed on each
 * call. AND and OR ask ConverterHelpers for one combined verdict and scale the chosen number by
 * the value count, while ADD sums a choice made for each value. Conversion runs one way only.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using SelbeVio.Dashboard.Resources.Helpers;

namespace SelbeVio.Dashboard.Resources.ValueConverters
{
    public sealed class MultiBooleanToDoubleConverter : DependencyObject, IMultiValueConverter
    {
        /// <summary>
        /// Member names are matched against the first parameter field, so their exact spelling is
        /// part of what XAML must write.
        /// </summary>
        private enum OpTypes
        {
            AND = 0,
            OR,
            ADD
        }

        public static readonly DependencyProperty DefaultParameterProperty = DependencyProperty.Register(
            nameof(DefaultParameter), typeof (string), typeof (MultiBooleanToDoubleConverter),
            new PropertyMetadata(default(string)));

        public string DefaultParameter
        {
            get { return (string) GetValue(DefaultParameterProperty); }
            set { SetValue(DefaultParameterProperty, value); }
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null)
                throw new ArgumentNullException($"{nameof(values)}");
            if (values.Length < 0)
                throw new ArgumentException($"{nameof(values)}");

            string sParameter = parameter as string;
            if (string.IsNullOrWhiteSpace(sParameter))
            {
                sParameter = DefaultParameter;
                if (string.IsNullOrWhiteSpace(sParameter))
                {
                    throw new ArgumentException($"{nameof(parameter)}");
                }
            }
            string[] sValues = sParameter.Split('|');
            if (sValues.Length != 3)
            {
                throw new ArgumentException($"{nameof(parameter)}");
            }

            OpTypes op;
            // Enum.TryParse is case-sensitive here and also accepts numbers. "1" maps to OR, while
            // "7" parses but matches no case and reaches the final throw.
            if (!Enum.TryParse(sValues[0], out op))
            {
                throw new ArgumentException($"{nameof(parameter)}");
            }

            double t = 0.0, f = 0.0;
            try
            {
                // Parsed with en-US rules, so "ADD|1.5|0" works under any UI culture.
                t = System.Convert.ToDouble(sValues[1], new CultureInfo("en-US"));
                f = System.Convert.ToDouble(sValues[2], new CultureInfo("en-US"));
            }
            catch (Exception)
            {
                throw new ArgumentException("Invalid Parameters");
            }

            switch (op)
            {
                case OpTypes.AND:
                    // Both outcomes are multiplied by the number of values. With three values and
                    // "AND|2|0.5", a true verdict gives 6 and a false one gives 1.5.
                    return ConverterHelpers.AndOperation(values) ? t*values.Count() : f*values.Count();
                case OpTypes.OR:
                    return ConverterHelpers.OrOperation(values) ? t*values.Count() : f*values.Count();
                case OpTypes.ADD:
                {
                    // Each value adds t or f on its own. Values true, false, true with "ADD|2|0.5"
                    // give 2 + 0.5 + 2 = 4.5, and an empty array gives 0.
                    double r = 0;
                    for (int i = 0; i < values.Count(); i++)
                    {
                        // Convert.ToBoolean throws for a value that is not convertible, such as
                        // DependencyProperty.UnsetValue.
                        if (System.Convert.ToBoolean(values[i]))
                        {
                            r += t;
                        }
                        else
                        {
                            r += f;
                        }
                    }

                    return r;
                }
            }
            throw new ArgumentException($"{nameof(parameter)}");
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
