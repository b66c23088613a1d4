/*
 * Turns a MacPolicy.CurrentUser.IsMemberOf call that takes one constant identity id into a SQL
 * EXISTS fragment. Team and system identities are looked up in the identity cache and rejected.
 * The emitted SQL searches for the id in the @identity_list parameter.
 */
using System;
using System.Globalization;
using System.Linq;
using Aras.QueryBuilder;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core.AccessControl.Mandatory
{
    class CurrentUserIsMemberOfConstantCodeGenerator : IMethodCodeGenerator
    {
        private readonly ICacheIdentity _cacheIdentity;
        private readonly IErrorLookup _errorLookup;

        public CurrentUserIsMemberOfConstantCodeGenerator(
            ICacheIdentity cacheIdentity,
            IErrorLookup errorLookup)
        {
            _cacheIdentity = cacheIdentity;
            _errorLookup = errorLookup;
        }

        public static MethodDefinition Definition { get; } = 
            new MethodDefinition("MacPolicy.CurrentUser.IsMemberOf",
                new QueryValueType[] { ConstantType.Instance });

        public string Generate(MethodCallExpression expression, MethodGeneratorContext context)
        {
            // Single throws unless there is exactly one parameter, and the cast expects it to be a
            // Constant, as Definition declares.
            string identityId = ((Constant)expression.Parameters.Single()).Value;

            GuidModuleInternal.IsIdValid(identityId, true);

            IdentityInfo identity = _cacheIdentity.GetIdentityInfo(CriteriaType.Id, identityId, false);
            // An id not found in the cache gives null, so it is not rejected and SQL is still
            // generated.
            if (identity != null && (identity.IsTeam || identity.IsSystem))
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture,
                    _errorLookup.Lookup("mp_NotSupportedIsMemberOfIdentity"),
                    identity.Name));
            }

            // CHARINDEX under a binary collation compares case-sensitively, and any position above
            // zero means the escaped id occurs somewhere in @identity_list.
            return FormattableString.Invariant($@"EXISTS(SELECT * FROM (SELECT CHARINDEX(N'{DBClasses.SqlQueryHelper.EscapeString(identityId)}' COLLATE Latin1_General_BIN2, @identity_list) AS ci) sci WHERE sci.ci > 0)");
        }
    }
}
