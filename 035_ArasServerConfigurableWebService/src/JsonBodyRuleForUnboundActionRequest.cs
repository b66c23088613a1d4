/*
 * Rejects unbound action calls whose JSON body holds a parameter name not declared for the action.
 * Only extra names are caught: declared parameters may be left out. Bound actions, actions with no
 * parameters and bodies that don't parse all pass.
 */
using System.Linq;
using System.Text.Json;

namespace Aras.Server.ConfigurableWebServices
{
    /// <summary>
    /// Validation rule to ensure that no not-declared params are specified in unbound action request body.
    /// </summary>
    internal class JsonBodyRuleForUnboundActionRequest : IValidationRule
    {
        public ValidationResult Validate(ValidationContext context)
        {
            // The action name from the path is the key into the schema's method table.
            string actionName = context.ODataPath.GetActionNameOnly();
            var actionDef = context.SchemaDefinition.Methods[actionName];
            var definedParams = actionDef.Parameters;

            if (actionDef.BoundTo == null && definedParams.Any())
            {
                var bodyJsonDocument = context.GetBodyAsJsonDocument();
                
                if (bodyJsonDocument != null)
                {
                    JsonElement.ObjectEnumerator actualParams = bodyJsonDocument.RootElement.EnumerateObject();

                    foreach (var param in actualParams)
                    {
                        // The first undeclared name ends the check with InvalidJsonBody; names are
                        // compared the way the parameter dictionary compares its keys.
                        if (!definedParams.ContainsKey(param.Name))
                            return new FailedValidationResult(ValidationViolation.InvalidJsonBody);
                    }
                }
            }

            return new SuccessfulValidationResult();
        }
    }
}
