/*
 * Holds validation rules added with AddRule and returns the violations found when a context is
 * checked.
 */
using System.Collections;
using System.Collections.Generic;

namespace Aras.Server.ConfigurableWebServices;

internal interface ICwsQueryHttpRequestValidator
{
    IList<ValidationViolation> ValidateRules(ValidationContext context);
    void AddRule(IValidationRule validationRule);
}
