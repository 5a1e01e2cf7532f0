/*
 * Validates the bound text of a WPF TextBox as a number of type TNumber within optional bounds and
 * reports localized messages. On Loaded it adds a NumericValidationRule to the Binding on Text;
 * each run of the rule sets HasValidated, calls ValidationCore and stores the result in
 * IsValueValid. Changes to Mandatory, Minimum, Maximum or a compare type revalidate through
 * UpdateValidators once a first validation has run, and losing keyboard focus revalidates
 * regardless. TOverflow is a wider type used to turn an overflow into a range message, and
 * subclasses set TypeMinimum and TypeMaximum per type through metadata.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using WPFLocalizeExtension.Extensions;

namespace SelbeVio.Dashboard.Resources.Controls {
    public abstract class IntegerTextBox<TNumber, TOverflow> : TextBox where TNumber : struct, IComparable, IFormattable, IConvertible, IComparable<TNumber>, IEquatable<TNumber>
                                                                 where TOverflow : struct, IComparable, IFormattable, IConvertible, IComparable<TOverflow>, IEquatable<TOverflow> {
        /// <summary>
        /// In the constructor no binding from markup has been applied yet, so handlers and the rule
        /// are attached on Loaded, when GetBinding(this, TextProperty) can find the binding.
        /// </summary>
        public IntegerTextBox() {
            Loaded += new RoutedEventHandler(IntegerTextBox_Loaded);
        }

        private void IntegerTextBox_Loaded(object sender, RoutedEventArgs e) {
            IntegerTextBox<TNumber, TOverflow> textBox = sender as IntegerTextBox<TNumber, TOverflow>;

            if (textBox != null) {
                PreviewTextInput += new TextCompositionEventHandler(IntegerTextBox_PreviewTextInput);
                PreviewMouseLeftButtonDown += new MouseButtonEventHandler(IntegerTextBox_PreviewMouseLeftButtonDown);
                MouseDoubleClick += new MouseButtonEventHandler(IntegerTextBox_MouseDoubleClick);
                GotKeyboardFocus += new KeyboardFocusChangedEventHandler(IntegerTextBox_GotKeyboardFocus);
                LostKeyboardFocus += new KeyboardFocusChangedEventHandler(IntegerTextBox_LostKeyboardFocus);
                // Only a Binding present on Text at load time gets the rule; without one nothing
                // validates and IsValueValid keeps its default false.
                AttachValidationRule();
            }
        }

        private void IntegerTextBox_PastingHandler(object sender, DataObjectPastingEventArgs e) {
            IntegerTextBox<TNumber, TOverflow> textBox = sender as IntegerTextBox<TNumber, TOverflow>;

            if (textBox != null) {
                String text = e.DataObject.GetData(e.FormatToApply) as String;
            }
        }

        private void IntegerTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
            IntegerTextBox<TNumber, TOverflow> textBox = sender as IntegerTextBox<TNumber, TOverflow>;

            if (textBox != null) {
                // Leaving the box revalidates whatever the binding's update trigger is.
                textBox.UpdateValidators();
            }
        }

        private void IntegerTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
            IntegerTextBox<TNumber, TOverflow> textBox = sender as IntegerTextBox<TNumber, TOverflow>;

            if (textBox != null) {
                // Selecting all on focus lets typing replace the whole number.
                textBox.SelectAll();
            }
        }

        private void IntegerTextBox_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            IntegerTextBox<TNumber, TOverflow> textBox = sender as IntegerTextBox<TNumber, TOverflow>;

            if (textBox != null) {
                textBox.SelectAll();
            }
        }

        private void IntegerTextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            IntegerTextBox<TNumber, TOverflow> textBox = sender as IntegerTextBox<TNumber, TOverflow>;

            if (textBox != null) {
                // A click on an unfocused box would place the caret and clear the selection made
                // by GotKeyboardFocus; focusing here and marking the event handled keeps the whole
                // text selected. Once the box has focus, clicks pass through and position the
                // caret as usual.
                if (!textBox.IsKeyboardFocusWithin) {
                    textBox.Focus();
                    e.Handled = true;
                }
            }
        }

        private void IntegerTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e) {
        }

        /// <summary>
        /// Mandatory, true by default, decides whether blank or whitespace-only text fails
        /// validation.
        /// </summary>
        public bool Mandatory {
            get {
                return (bool)GetValue(MandatoryProperty);
            }
            set {
                SetValue(MandatoryProperty, value);
            }
        }

        public static readonly DependencyProperty MandatoryProperty = DependencyProperty.Register("Mandatory", typeof(bool), typeof(IntegerTextBox<TNumber, TOverflow>),
            new PropertyMetadata(true, new PropertyChangedCallback(OnMandatoryChanged)));

        private static void OnMandatoryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            IntegerTextBox<TNumber, TOverflow> textBox = (IntegerTextBox<TNumber, TOverflow>)d;

            if (textBox != null) {
                // The HasValidated check keeps a change made before any validation, such as a
                // value set in XAML, from showing errors on a box that has not been validated yet.
                if (textBox.HasValidated) {
                    textBox.UpdateValidators();
                }
            }
        }

        /// <summary>
        /// Read-only limits of TNumber itself, defaulting to default(TNumber), that is zero. The
        /// key is protected so derived types can override the default metadata per concrete type,
        /// and ValidationCore falls back to these when Minimum or Maximum is null.
        /// </summary>
        protected static readonly DependencyPropertyKey TypeMinimumPropertyKey = DependencyProperty.RegisterReadOnly("TypeMinimum", typeof(TNumber), typeof(IntegerTextBox<TNumber, TOverflow>),
            new PropertyMetadata(default(TNumber)));

        public static readonly DependencyProperty TypeMinimumProperty = TypeMinimumPropertyKey.DependencyProperty;

        public TNumber TypeMinimum {
            get {
                return (TNumber)GetValue(TypeMinimumProperty);
            }
        }

        protected static readonly DependencyPropertyKey TypeMaximumPropertyKey = DependencyProperty.RegisterReadOnly("TypeMaximum", typeof(TNumber), typeof(IntegerTextBox<TNumber, TOverflow>),
            new PropertyMetadata(default(TNumber)));

        public static readonly DependencyProperty TypeMaximumProperty = TypeMaximumPropertyKey.DependencyProperty;

        public TNumber TypeMaximum {
            get {
                return (TNumber)GetValue(TypeMaximumProperty);
            }
        }

        /// <summary>
        /// Optional lower bound; null means TypeMinimum is used.
        /// </summary>
        public TNumber? Minimum {
            get {
                return (TNumber?)GetValue(MinimumProperty);
            }
            set {
                SetValue(MinimumProperty, value);
            }
        }

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(TNumber?), typeof(IntegerTextBox<TNumber, TOverflow>),
            new PropertyMetadata(null, new PropertyChangedCallback(OnMinimumChanged)));

        private static void OnMinimumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            IntegerTextBox<TNumber, TOverflow> textBox = (IntegerTextBox<TNumber, TOverflow>)d;

            if (textBox != null) {
                if (textBox.HasValidated) {
                    textBox.UpdateValidators();
                }
            }
        }

        /// <summary>
        /// GE makes Minimum inclusive; any other value makes it strict, so a value equal to the
        /// bound fails.
        /// </summary>
        public MinimumCompareType MinimumCompareType {
            get {
                return (MinimumCompareType)GetValue(MinimumCompareTypeProperty);
            }
            set {
                SetValue(MinimumCompareTypeProperty, value);
            }
        }

        public static readonly DependencyProperty MinimumCompareTypeProperty = DependencyProperty.Register("MinimumCompareType", typeof(MinimumCompareType), typeof(IntegerTextBox<TNumber, TOverflow>),
            new PropertyMetadata(MinimumCompareType.GE, new PropertyChangedCallback(OnMinimumCompareTypeChanged)));

        private static void OnMinimumCompareTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            IntegerTextBox<TNumber, TOverflow> textBox = (IntegerTextBox<TNumber, TOverflow>)d;

            if (textBox != null) {
                if (textBox.HasValidated) {
                    textBox.UpdateValidators();
                }
            }
        }

        /// <summary>
        /// Optional upper bound; null means TypeMaximum is used.
        /// </summary>
        public TNumber? Maximum {
            get {
                return (TNumber?)GetValue(MaximumProperty);
            }
            set {
                SetValue(MaximumProperty, value);
            }
        }

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(TNumber?), typeof(IntegerTextBox<TNumber, TOverflow>),
            new PropertyMetadata(null, new PropertyChangedCallback(OnMaximumChanged)));

        private static void OnMaximumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            IntegerTextBox<TNumber, TOverflow> textBox = (IntegerTextBox<TNumber, TOverflow>)d;

            if (textBox != null) {
                if (textBox.HasValidated) {
                    textBox.UpdateValidators();
                }
            }
        }

        /// <summary>
        /// LE makes Maximum inclusive; any other value makes it strict.
        /// </summary>
        public MaximumCompareType MaximumCompareType {
            get {
                return (MaximumCompareType)GetValue(MaximumCompareTypeProperty);
            }
            set {
                SetValue(MaximumCompareTypeProperty, value);
            }
        }

        public static readonly DependencyProperty MaximumCompareTypeProperty = DependencyProperty.Register("MaximumCompareType", typeof(MaximumCompareType), typeof(IntegerTextBox<TNumber, TOverflow>),
            new PropertyMetadata(MaximumCompareType.LE, new PropertyChangedCallback(OnMaximumCompareTypeChanged)));

        private static void OnMaximumCompareTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            IntegerTextBox<TNumber, TOverflow> textBox = (IntegerTextBox<TNumber, TOverflow>)d;

            if (textBox != null) {
                if (textBox.HasValidated) {
                    textBox.UpdateValidators();
                }
            }
        }

        /// <summary>
        /// Becomes true the first time the rule runs and is not reset in this class; it gates
        /// revalidation triggered by property changes.
        /// </summary>
        internal bool HasValidated {
            get {
                return (bool)GetValue(HasValidatedProperty);
            }
            set {
                SetValue(HasValidatedProperty, value);
            }
        }

        internal static readonly DependencyProperty HasValidatedProperty = DependencyProperty.Register("HasValidated", typeof(bool), typeof(IntegerTextBox<TNumber, TOverflow>),
            new PropertyMetadata(false));

        /// <summary>
        /// Result of the last validation, kept as a dependency property so it can be bound; within
        /// this class only the rule writes it.
        /// </summary>
        public bool IsValueValid {
            get {
                return (bool)GetValue(IsValueValidProperty);
            }
            set {
                SetValue(IsValueValidProperty, value);
            }
        }

        public static readonly DependencyProperty IsValueValidProperty = DependencyProperty.Register("IsValueValid", typeof(bool), typeof(IntegerTextBox<TNumber, TOverflow>),
            new PropertyMetadata(false));

        /// <summary>
        /// Adapter from WPF's ValidationRule to the owning box: it keeps a back-reference to the
        /// box and forwards every check to its ValidationCore.
        /// </summary>
        internal class NumericValidationRule<TNumberV, TParserV> : ValidationRule where TNumberV : struct, IComparable, IFormattable, IConvertible, IComparable<TNumberV>, IEquatable<TNumberV>
                                                                                  where TParserV : struct, IComparable, IFormattable, IConvertible, IComparable<TParserV>, IEquatable<TParserV> {
            public NumericValidationRule(IntegerTextBox<TNumberV, TParserV> tb) {
                TextBox = tb;
            }

            public IntegerTextBox<TNumberV, TParserV> TextBox { get; set; }

            public override ValidationResult Validate(object value, CultureInfo cultureInfo) {
                // Setting this before validating means later changes to bounds, compare types or
                // Mandatory revalidate from now on.
                TextBox.HasValidated = true;
                ValidationResult ret = TextBox.ValidationCore(value, cultureInfo);
                TextBox.IsValueValid = ret.IsValid;
                return ret;
            }
        }

        private void AttachValidationRule() {
            Binding b = BindingOperations.GetBinding(this, TextProperty);

            if (b != null) {
                NumericValidationRule<TNumber, TOverflow> rule = new NumericValidationRule<TNumber, TOverflow>(this);
                b.ValidationRules.Add(rule);
            }
        }

        /// <summary>
        /// Walking backwards keeps the indices of unvisited rules stable as RemoveAt shifts later
        /// items; the back-reference is cleared so the removed rule no longer points at the box.
        /// </summary>
        private void DetachValidationRule() {
            Binding b = BindingOperations.GetBinding(this, TextProperty);

            if (b != null) {
                for (int i = b.ValidationRules.Count - 1; i >= 0; i--) {
                    NumericValidationRule<TNumber, TOverflow> rule = b.ValidationRules[i] as NumericValidationRule<TNumber, TOverflow>;

                    if (rule != null) {
                        rule.TextBox = null;
                        b.ValidationRules.RemoveAt(i);
                    }
                }
            }
        }

        protected void UpdateValidators() {
            BindingExpression expression = GetBindingExpression(TextProperty);

            if (expression != null) {
                // Clearing the error and then pushing Text to the source runs the binding's
                // validation rules again with the current settings; with no binding expression
                // nothing happens.
                Validation.ClearInvalid(expression);
                expression.UpdateSource();
            }
        }

        /// <summary>
        /// Hidden or collapsed boxes are always valid, so only visible ones can block; blank text
        /// fails only when Mandatory. Other text is parsed to TNumber by Convert.ChangeType, which
        /// uses the current culture, and compared with the effective bounds; each failure returns a
        /// localized message whose argument is the type name or the bound formatted with
        /// GetFormatString.
        /// </summary>
        public virtual ValidationResult ValidationCore(object value, CultureInfo cultureInfo) {
            if (Visibility != Visibility.Visible) {
                return new ValidationResult(true, null);
            }

            string valueStr = value as string;

            if (!String.IsNullOrWhiteSpace(valueStr)) {
                TNumber valueNum;

                try {
                    valueNum = (TNumber)Convert.ChangeType(valueStr, typeof(TNumber));
                } catch (InvalidCastException) {
                    return new ValidationResult(false, String.Format(GetLocalizedText("NumericTextBox_InvalidCastException"), typeof(TNumber).Name));
                } catch (FormatException) {
                    return new ValidationResult(false, String.Format(GetLocalizedText("NumericTextBox_FormatException"), typeof(TNumber).Name));
                } catch (OverflowException) {
                    if (typeof(TNumber) != typeof(TOverflow)) {
                        TOverflow valueLong;

                        try {
                            valueLong = (TOverflow)Convert.ChangeType(valueStr, typeof(TOverflow));
                        } catch (OverflowException) {
                            return new ValidationResult(false, String.Format(GetLocalizedText("NumericTextBox_OverflowException"), typeof(TNumber).Name));
                        }

                        // The conditional yields a TNumber? that is boxed and converted, so the
                        // explicit Minimum if set, else TypeMinimum, is compared as a TOverflow.
                        TOverflow minLong = (TOverflow)Convert.ChangeType(Minimum != null ? Minimum : TypeMinimum, typeof(TOverflow));

                        if (MinimumCompareType == MinimumCompareType.GE) {
                            if (valueLong.CompareTo(minLong) < 0) {
                                return new ValidationResult(false, String.Format(GetLocalizedText("NumericTextBox_MinValueGE"), minLong.ToString(GetFormatString(), CultureInfo.CurrentCulture)));
                            }
                        } else {
                            if (valueLong.CompareTo(minLong) <= 0) {
                                return new ValidationResult(false, String.Format(GetLocalizedText("NumericTextBox_MinValueGT"), minLong.ToString(GetFormatString(), CultureInfo.CurrentCulture)));
                            }
                        }

                        TOverflow maxLong = (TOverflow)Convert.ChangeType(Maximum != null ? Maximum : TypeMaximum, typeof(TOverflow));

                        if (MaximumCompareType == MaximumCompareType.LE) {
                            if (valueLong.CompareTo(maxLong) > 0) {
                                return new ValidationResult(false, String.Format(GetLocalizedText("NumericTextBox_MaxValueLE"), maxLong.ToString(GetFormatString(), CultureInfo.CurrentCulture)));
                            }
                        } else {
                            if (valueLong.CompareTo(maxLong) >= 0) {
                                return new ValidationResult(false, String.Format(GetLocalizedText("NumericTextBox_MaxValueLT"), maxLong.ToString(GetFormatString(), CultureInfo.CurrentCulture)));
                            }
                        }
                    }

                    // Reached when TNumber and TOverflow are the same type, so no wider parse is
                    // tried, or when the wider value passes both bound checks; either way the
                    // format message is returned.
                    return new ValidationResult(false, String.Format(GetLocalizedText("NumericTextBox_FormatException"), typeof(TNumber).Name));
                } catch (Exception) {
                    // Any other exception from the conversion yields the generic message.
                    return new ValidationResult(false, String.Format(GetLocalizedText("NumericTextBox_Exception"), typeof(TNumber).Name));
                }

                // Whichever of Minimum or TypeMinimum applies is compared as is. With Minimum 10
                // and a strict compare type, 10 fails with MinValueGT and 11 passes; with GE, 10
                // passes.
                TNumber minNum = Minimum != null ? Minimum.Value : TypeMinimum;

                if (MinimumCompareType == MinimumCompareType.GE) {
                    if (valueNum.CompareTo(minNum) < 0) {
                        return new ValidationResult(false, String.Format(GetLocalizedText("NumericTextBox_MinValueGE"), minNum.ToString(GetFormatString(), CultureInfo.CurrentCulture)));
                    }
                } else {
                    if (valueNum.CompareTo(minNum) <= 0) {
                        return new ValidationResult(false, String.Format(GetLocalizedText("NumericTextBox_MinValueGT"), minNum.ToString(GetFormatString(), CultureInfo.CurrentCulture)));
                    }
                }

                TNumber maxNum = Maximum != null ? Maximum.Value : TypeMaximum;

                if (MaximumCompareType == MaximumCompareType.LE) {
                    if (valueNum.CompareTo(maxNum) > 0) {
                        return new ValidationResult(false, String.Format(GetLocalizedText("NumericTextBox_MaxValueLE"), maxNum.ToString(GetFormatString(), CultureInfo.CurrentCulture)));
                    }
                } else {
                    if (valueNum.CompareTo(maxNum) >= 0) {
                        return new ValidationResult(false, String.Format(GetLocalizedText("NumericTextBox_MaxValueLT"), maxNum.ToString(GetFormatString(), CultureInfo.CurrentCulture)));
                    }
                }
            } else {
                // Blank text with Mandatory false skips every check and is valid.
                if (Mandatory) {
                    return new ValidationResult(false, GetLocalizedText("NumericTextBox_Blank"));
                }
            }

            return new ValidationResult(true, null);
        }

        /// <summary>
        /// Applies the same rules as ValidationCore without localization, visibility or side
        /// effects: blank passes only when not Mandatory, any conversion exception, overflow
        /// included, gives false, and bounds are applied only when checkRange is true.
        /// </summary>
        public virtual bool IsValid(String valueStr, Boolean checkRange) {
            if (String.IsNullOrWhiteSpace(valueStr)) {
                return !Mandatory;
            }

            TNumber valueNum;

            try {
                valueNum = (TNumber)Convert.ChangeType(valueStr, typeof(TNumber));
            } catch (Exception) {
                return false;
            }

            if (checkRange) {
                TNumber minNum = Minimum != null ? Minimum.Value : TypeMinimum;
                TNumber maxNum = Maximum != null ? Maximum.Value : TypeMaximum;

                if (MinimumCompareType == MinimumCompareType.GE) {
                    if (valueNum.CompareTo(minNum) < 0) {
                        return false;
                    }
                } else {
                    if (valueNum.CompareTo(minNum) <= 0) {
                        return false;
                    }
                }
                if (MaximumCompareType == MaximumCompareType.LE) {
                    if (valueNum.CompareTo(maxNum) > 0) {
                        return false;
                    }
                } else {
                    if (valueNum.CompareTo(maxNum) >= 0) {
                        return false;
                    }
                }
            }

            return true;
        }

        protected String GetLocalizedText(string key) {
            // The key is prefixed with the assembly and dictionary names in the form LocExtension
            // resolves, so message texts come from the Translations resources of
            // SelbeVio.Dashboard.Resources.
            return LocExtension.GetLocalizedValue<string>("SelbeVio.Dashboard.Resources:Translations:" + key, null, null);
        }

        /// <summary>
        /// Integer bounds appear in messages with "D0", plain digits without group separators; the
        /// floating-point base overrides this.
        /// </summary>
        protected virtual string GetFormatString() { return "D0"; }
    }
}
