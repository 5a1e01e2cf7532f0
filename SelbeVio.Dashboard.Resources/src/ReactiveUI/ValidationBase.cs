using System.ComponentModel.DataAnnotations;

namespace ReactiveUI
{
    /// <summary>
    /// Base of the validation attributes: the null and blank checks every attribute runs first,
    /// and the standard failure message.
    /// </summary>
    public abstract class ValidationBase : ValidationAttribute
    {
        /// <summary>
        /// When false (the default), a null value fails validation.
        /// </summary>
        public bool AllowNull { get; set; }

        /// <summary>
        /// When false, an empty or white-space string fails validation. Blanks are allowed by
        /// default.
        /// </summary>
        public bool AllowBlanks { get; set; } = true;

        /// <summary>
        /// Returns the failure for a null or blank value that is not allowed, otherwise null, so
        /// the attribute goes on with its own check.
        /// </summary>
        protected ValidationResult isValidViaNullOrBlank(object value, ValidationContext validationContext)
        {
            if (value == null)
            {
                return AllowNull ? null : getStandardMessage(validationContext);
            }

            if (!AllowBlanks && value is string text && string.IsNullOrWhiteSpace(text))
            {
                return getStandardMessage(validationContext);
            }

            return null;
        }

        /// <summary>
        /// The ErrorMessage if one is set, else "The field {name} is invalid.", for the member
        /// being validated.
        /// </summary>
        protected ValidationResult getStandardMessage(ValidationContext validationContext)
        {
            return new ValidationResult(FormatErrorMessage(validationContext.DisplayName),
                validationContext.MemberName == null ? null : new[] { validationContext.MemberName });
        }
    }
}
