using System;

namespace Aras.Server.ConfigurableWebServices
{
    /// <summary>
    /// Validation rule to ensure that "edit" action is allowed for the Item Type for PUT method. 
    /// </summary>
    internal class AllowedActionsRuleForHttpMethodPut : IValidationRule
    {
        public ValidationResult Validate(ValidationContext context)
        {
            // A null list means no actions are defined, and that is treated the same as "edit"
            // being absent.
            var allowedActionsList = ItemTypeAllowedActionsProvider.GetAllowedActionsList(context.ODataPath, context.SchemaDefinition);

            if (allowedActionsList == null || !allowedActionsList.Contains("edit"))
            {
                return new FailedValidationResult(ValidationViolation.MethodIsNotAllowed);
            }

            return new SuccessfulValidationResult();
        }
    }
}
