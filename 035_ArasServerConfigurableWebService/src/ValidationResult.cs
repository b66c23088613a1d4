/*
 * Results returned by validation rules. Succeeded tells the two kinds apart, and only the failed
 * kind carries the ValidationViolation that names the reason. Each class sets Succeeded once, in
 * its constructor.
 */
namespace Aras.Server.ConfigurableWebServices
{
    /// <summary>
    /// Validation rule application result.
    /// </summary>
    internal abstract class ValidationResult
    {
        internal abstract bool Succeeded { get; }
    }

    internal class SuccessfulValidationResult: ValidationResult
    {
        internal override bool Succeeded { get; }

        internal SuccessfulValidationResult()
        {
            Succeeded = true;
        }
    }

    internal class FailedValidationResult: ValidationResult
    {
        internal override bool Succeeded { get; }

        internal FailedValidationResult(ValidationViolation validationViolation)
        {
            Succeeded = false;
            ValidationViolation = validationViolation;
        }

        /// <summary>
        /// Set only through the constructor.
        /// </summary>
        internal ValidationViolation ValidationViolation { get; }
    }
}
