/*
 * Validates a member by first applying the inherited null-or-blank check, which can end validation
 * early, then calling a public instance method on the validated object and returning the standard
 * message when that method reports false.
 */
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace ReactiveUI
{
    public class ValidatesViaMethodAttribute : ValidationBase 
    {
        public string Name { get; set; }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            var result = isValidViaNullOrBlank(value, validationContext);
            if (result != null)
            {
                return result;
            }

            // With Name unset and member Email, the method looked up is IsEmailValid.
            var methodName = Name ?? string.Format("Is{0}Valid", validationContext.MemberName);
            var method = validationContext.ObjectType.GetMethod(methodName, BindingFlags.Public | BindingFlags.Instance);
            // The method must take the value as its only argument and return bool.
            var valid = (bool)method.Invoke(validationContext.ObjectInstance, new object[] { value });

            return valid ? null : getStandardMessage(validationContext);
        }
    }
}
