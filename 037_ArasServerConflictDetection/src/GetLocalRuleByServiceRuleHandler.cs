/*
 * Turns service conflict detection rules into local rule objects. For each rule it looks up a
 * server method ID by the rule's name, compiles that method into a type, and creates an instance
 * with the server connection and the name. Results keep the input order. The first rule with no
 * name, or with a name that matches no method, ends the whole call with an exception, and no
 * partial list is returned.
 */
using System;
using System.Collections.Generic;
using Aras.IOM;
using Aras.IOME.ConflictDetection;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.MethodInvocation.Compilers;

namespace Aras.Server.ConflictDetection;

internal sealed class GetLocalRuleByServiceRuleHandler : IActionHandler<GetLocalRuleByServiceRule, IList<IConflictDetectionRule>>
{
    private readonly ICacheMethod _cacheMethod;
    private readonly IServerMethodTypeCompiler _methodTypeCompiler;
    private readonly IServerConnection _iomConnection;
    private readonly IErrorLookup _errorLookup;

    public GetLocalRuleByServiceRuleHandler(
        ICacheMethod cacheMethod,
        IServerMethodTypeCompiler methodTypeCompiler,
        IServerConnection iomConnection,
        IErrorLookup errorLookup)
    {
        _cacheMethod = cacheMethod;
        _methodTypeCompiler = methodTypeCompiler;
        _iomConnection = iomConnection;
        _errorLookup = errorLookup;
    }

    public IList<IConflictDetectionRule> Invoke(GetLocalRuleByServiceRule action)
    {
        IEnumerable<ServiceConflictDetectionRule> rules = action.Rules;
        List<IConflictDetectionRule> localRules = new();

        foreach (ServiceConflictDetectionRule serviceRule in rules)
        {
            // The name is both the lookup key and a constructor argument, so a null name is
            // rejected before either use.
            if (serviceRule.Name is null) throw new InvalidOperationException("ServiceConflictDetectionRule.Name can't be null");
            string mId = _cacheMethod.GetMethodIdByName(serviceRule.Name);
            if (string.IsNullOrEmpty(mId))
            {
                // The message comes from the error lookup by key, with the rule name passed in for
                // the message text.
                throw new InvalidOperationException(_errorLookup.Lookup("ExecuteMethodByName_methodNotFound", serviceRule.Name));
            }

            // The compiled type needs a constructor that takes the connection and the name, and it
            // must derive from LocalConflictDetectionRule, or the creation or the cast throws.
            LocalConflictDetectionRule localRule = (LocalConflictDetectionRule)Activator.CreateInstance(
                _methodTypeCompiler.DoCompile(mId),
                _iomConnection, serviceRule.Name);

            localRules.Add((IConflictDetectionRule)localRule);
        }

        return localRules;
    }
}
