using System;

namespace Aras.Server.ConfigurableWebServices
{
    /// <summary>
    /// Validation rule to ensure that "add" action is allowed for the Item Type for POST method. 
    /// </summary>
    internal class AllowedActionsRuleForHttpMethodPost : IValidationRule
    {
        public ValidationResult Validate(ValidationContext context)
        {
            // A null list means no actions are defined, and that is treated the same as "add"
            // being absent.
            var allowedActionsList = ItemTypeAllowedActionsProvider.GetAllowedActionsList(context.ODataPath, context.SchemaDefinition);
            
            if (allowedActionsList == null || !allowedActionsList.Contains("add"))
            {
                return new FailedValidationResult(ValidationViolation.MethodIsNotAllowed);
            }
            
            return new SuccessfulValidationResult();
        }
    }
}
