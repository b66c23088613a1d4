/*
 * Lists the reasons a request can fail validation; ICwsQueryHttpRequestValidator.ValidateRules
 * returns a list of them.
 */
namespace Aras.Server.ConfigurableWebServices
{
    /// <summary>
    /// Why a validation rule refused a request.
    /// </summary>
    internal enum ValidationViolation
    {
        /// <summary>
        /// Values are numbered from 0 in this order, so inserting a member shifts the numbers of
        /// those after it.
        /// </summary>
        MethodIsNotAllowed,
        BadRequest,
        InvalidJsonBody,
        ForbiddenPropertyInJsonBody,
        ActionIsNotAllowedInJsonBody,
        MissingRequiredProperty,
        AttemptingToDeleteRequiredProperty,
        AttemptingToUpdateSystemUnchangeableProperty,
        MissingSystemProperty,
        OrderByClauseContainsDuplicates,
    }
}
