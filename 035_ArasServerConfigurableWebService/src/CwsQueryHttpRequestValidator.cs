/*
 * Base validator holding an ordered rule list that subclasses fill in their constructors and
 * callers can extend with AddRule. ValidateRules runs every rule against the same context without
 * stopping at a failure.
 */
using System.Collections;
using System.Collections.Generic;

namespace Aras.Server.ConfigurableWebServices
{
	internal class CwsQueryHttpRequestValidator : ICwsQueryHttpRequestValidator
	{
		private readonly List<IValidationRule> _validationRules = new List<IValidationRule>();

		protected IList<IValidationRule> ValidationRules
		{
			get
			{
				return _validationRules;
			}
		}

		public IList<ValidationViolation> ValidateRules(ValidationContext context)
		{
			var violations = new List<ValidationViolation>();

			// Each failed rule adds one violation in rule order; an empty list means every rule
			// passed.
			_validationRules.ForEach(delegate (IValidationRule validationRule)
			{
				if (validationRule.Validate(context) is FailedValidationResult failedValidationResult)
				{
					violations.Add(failedValidationResult.ValidationViolation);
				}
			});

			return violations;
		}

		public void AddRule(IValidationRule validationRule)
		{
			_validationRules.Add(validationRule);
		}
	}
}
