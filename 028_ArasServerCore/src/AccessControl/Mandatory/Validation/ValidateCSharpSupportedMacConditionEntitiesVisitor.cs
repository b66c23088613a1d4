using System.Collections.Generic;
using System.Globalization;
using Aras.QueryBuilder;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core.AccessControl.Mandatory.Validation
{
    /// <summary>
    /// Collects the parts of a condition that the compiled (C#) check of a policy cannot evaluate:
    /// EXISTS and the methods it has no code for. CollectedErrors are cleared by nothing, so one
    /// instance serves one condition at a time and is read after its walk.
    /// </summary>
    internal sealed class ValidateCSharpSupportedMacConditionEntitiesVisitor : ExpressionVisitorEmpty
    {
        /// <summary>The methods CSharpMethodCallExpressionGenerator turns into code.</summary>
        private static readonly HashSet<string> SupportedMethods = new HashSet<string>
        {
            "MacPolicy.CurrentUser.IsMemberOf",
            "MacPolicy.String.Contains",
            "MacPolicy.Collection.IsEmpty",
            "MacPolicy.Collection.Overlaps",
            "MacPolicy.Collection.Contains",
            "MacPolicy.CurrentItem.HasUserVisibilityPolicyAccess",
            "MacPolicy.CurrentItem.IsClassifiedByXClass",
            "MacPolicy.CurrentItem.IsXPropertyDefined",
            "MacPolicy.CurrentUser.IsClassifiedByXClass",
            "MacPolicy.CurrentUser.IsXPropertyDefined",
        };

        private readonly IErrorLookup _errorLookup;
        private readonly List<string> _errors = new List<string>();

        public ValidateCSharpSupportedMacConditionEntitiesVisitor(IErrorLookup errorLookup)
        {
            _errorLookup = errorLookup;
        }

        public IReadOnlyCollection<string> CollectedErrors => _errors;

        public override void Visit(ExistsExpression expression)
        {
            _errors.Add(string.Format(CultureInfo.InvariantCulture, _errorLookup.Lookup("mp_UnsupportedWord"), nameof(ExistsExpression)));
        }

        public override void Visit(MethodCallExpression expression)
        {
            var methodName = (string)expression.MethodName;
            if (!SupportedMethods.Contains(methodName))
            {
                _errors.Add(_errorLookup.Lookup("mp_MethodNotFound", methodName));
            }
        }
    }
}
