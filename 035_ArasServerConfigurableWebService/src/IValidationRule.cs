/*
 * One validation rule: it checks a context and returns a result.
 */
using System;

namespace Aras.Server.ConfigurableWebServices;

internal interface IValidationRule
{
    ValidationResult Validate(ValidationContext context);
}
