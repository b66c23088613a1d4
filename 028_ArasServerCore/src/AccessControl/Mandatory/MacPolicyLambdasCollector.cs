/*
 * Compiles a MAC policy into a predicate over the current item and the current user.
 * CreateLambdaByMacPolicy combines the policy's Discover and Get conditions.
 * CreateLambdaByMacCondition turns one condition into a delegate: it parses the condition, checks
 * the parser's validation results and runs a validation visitor. It then walks the expression with
 * a C# visitor built for the item type and takes that visitor's lambda. Any validation failure
 * throws instead of returning a delegate.
 */
using System;
using System.Linq;
using Aras.QueryBuilder;
using Aras.Server.Core;
using Aras.Server.Core.AccessControl.Mandatory.Validation;

namespace Aras.Server.Core.AccessControl.Mandatory;

internal class MacPolicyLambdasCollector : IMacPolicyLambdasCollector
{
    private readonly IMacConditionParser _conditionParser;
    private readonly IMacCsharpExpressionVisitorCreator _csharpExpressionVisitorCreator;
    private readonly ValidateCSharpSupportedMacConditionEntitiesVisitor _validateCSharpSupportedMacConditionEntitiesVisitor;

    public MacPolicyLambdasCollector(
        IMacConditionParser conditionParser,
        IMacCsharpExpressionVisitorCreator csharpExpressionVisitorCreator, 
        ValidateCSharpSupportedMacConditionEntitiesVisitor validateCSharpSupportedMacConditionEntitiesVisitor)
    {
        _conditionParser = conditionParser;
        _csharpExpressionVisitorCreator = csharpExpressionVisitorCreator;
        _validateCSharpSupportedMacConditionEntitiesVisitor = validateCSharpSupportedMacConditionEntitiesVisitor;
    }

    public Func<ItemWithProperties, ItemWithProperties, bool> CreateLambdaByMacPolicy(MacPolicy macPolicy, ItemTypeInfo itemTypeInfo)
    {
        // When Discover equals Get, one compiled delegate serves both, so the condition is parsed
        // and compiled once instead of twice.
        if (macPolicy.Discover.Equals(macPolicy.Get))
        {
            return CreateLambdaByMacCondition(macPolicy.Discover, itemTypeInfo);
        }

        var discoverLambda = CreateLambdaByMacCondition(macPolicy.Discover, itemTypeInfo);
        var getLambda = CreateLambdaByMacCondition(macPolicy.Get, itemTypeInfo);

        bool Lambda(ItemWithProperties currentItem, ItemWithProperties currentUser)
        {
            // Access is granted if either condition holds; || skips the Get delegate whenever
            // Discover already returns true.
            return discoverLambda(currentItem, currentUser) || getLambda(currentItem, currentUser);
        }

        return Lambda;
    }

    private Func<ItemWithProperties, ItemWithProperties, bool> CreateLambdaByMacCondition(MacCondition macCondition, ItemTypeInfo itemTypeInfo)
    {
        var expression = _conditionParser.Parse(macCondition, out var validationResult);

        if (validationResult.Any())
        {
            // Parser validation messages are joined with CRLF into one plain Exception, while
            // errors from the validation visitor below are raised as InnovatorServerException.
            throw new Exception(string.Join("\r\n", validationResult));
        }

        // Validation runs before any C# visitor is created, so an expression with unsupported
        // entities never reaches code generation.
        expression.Accept(_validateCSharpSupportedMacConditionEntitiesVisitor);

        if (_validateCSharpSupportedMacConditionEntitiesVisitor.CollectedErrors.Any())
        {
            throw new InnovatorServerException(string.Join("\r\n", _validateCSharpSupportedMacConditionEntitiesVisitor.CollectedErrors));
        }

        // A new C# visitor is made for each condition because it is bound to this itemTypeInfo and
        // produces the lambda for this one expression.
        var csharpVisitor = _csharpExpressionVisitorCreator.Create(itemTypeInfo);

        expression.Accept(csharpVisitor);

        var lambda = csharpVisitor.GetLambda();

        // Only a result equal to true grants access; any other result counts as denied.
        return (c, u) => lambda(c, u) == true;
    }
}
