/*
 * Validation attribute that fails null, empty and whitespace-only strings, which
 * RegularExpressionAttribute lets through; pairing the two makes a property both required and
 * patterned.
 */
using System.ComponentModel.DataAnnotations;

namespace Models
{
    [System.AttributeUsage(System.AttributeTargets.Property
        | System.AttributeTargets.Field)]
    public sealed class StringIsNotNullEmptyWhiteSpaceAttribute : ValidationAttribute
    {
        /// <summary>
        /// This method validates target string to be not empty
        /// or filled with space symbols
        /// </summary>
        /// <param name="value">The string to validate</param>
        /// <param name="validationContext">Makes no sense
        /// in current library version</param>
        /// <returns>Success if value contains
        /// at least one non-whitespace symbol
        /// and  any Error or ValidationResult object otherwise</returns>
        protected override ValidationResult IsValid(object value,
            ValidationContext validationContext)
        {
            // A non-string value becomes null through the as-cast, so it fails as well.
            string data = value as string;
            if (!string.IsNullOrWhiteSpace(data))
            {
                return ValidationResult.Success;
            }
            // FormatErrorMessage inserts its argument into the message at {0}. The messages used
            // with this attribute have no placeholder, so they come back unchanged.
            return new ValidationResult(FormatErrorMessage(ErrorMessage));
        }
    }
}
