/*
 * Mediator action whose result is a tuple of SQL text and its command parameter collection.
 */
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.Client.SoapActions
{
    internal sealed record GenerateSqlAndParams : IAction<(string sql, InnovatorDBCommandParameterCollection parameters)>;
}
