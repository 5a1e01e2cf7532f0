/*
 * Works like the double version but with integers: an "OP|true|false" parameter, where OP is AND,
 * OR or ADD, picks or sums integers over the boolean inputs. The parameter beats DefaultParameter,
 * which applies only when the parameter is missing, is not a string, or is whitespace. AND and OR
 * take one verdict from ConverterHelpers and multiply the chosen integer by the value count, while
 * ADD adds one integer per value. Results are boxed ints, and conversion runs one way only.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Effects;
using SelbeVio.Dashboard.Resources.Helpers;

namespace SelbeVio.Dashboard.Resources.ValueConverters
{
    public sealed class MultiBooleanToIntConverter : DependencyObject, IMultiValueConverter
    {
        private enum OpTypes
        {
            AND = 0,
            OR,
            ADD
        }

        public static readonly DependencyProperty DefaultParameterProperty = DependencyProperty.Register(
            nameof(DefaultParameter), typeof (string), typeof (MultiBooleanToIntConverter),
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
            // The match is case-sensitive and also takes numeric text, so "2|1|0" selects ADD.
            if (!Enum.TryParse(sValues[0], out op))
            {
                throw new ArgumentException($"{nameof(parameter)}");
            }

            int t = 0, f = 0;
            try
            {
                // Integers are parsed with the current culture, so a decimal such as "0.5" fails
                // and surfaces as ArgumentException.
                t = System.Convert.ToInt32(sValues[1]);
                f = System.Convert.ToInt32(sValues[2]);
            }
            catch (Exception)
            {
                throw new ArgumentException("Invalid Parameters");
            }

            
            switch (op)
            {
                case OpTypes.AND:
                    // With four values and "OR|3|1", a true verdict yields 12 and a false one
                    // yields 4.
                    return ConverterHelpers.AndOperation(values) ? t*values.Count() : f*values.Count();
                case OpTypes.OR:
                    return ConverterHelpers.OrOperation(values) ? t * values.Count() : f * values.Count();
                case OpTypes.ADD:
                {
                    // Sums one integer per value. True, true, false with "ADD|5|-1" gives 5 + 5 -
                    // 1 = 9, and an empty array gives 0.
                    int r = 0;
                    for (int i = 0; i < values.Count(); i++)
                    {
                        // Each value is unboxed directly as bool, so a value of any other type,
                        // including a boolean string, throws InvalidCastException.
                        if ((bool) values[i])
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
