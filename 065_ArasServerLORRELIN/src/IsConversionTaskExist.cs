/*
 * Mediator request with rule id, file id and file type, answered with a bool.
 */
using Aras.Mediator;

namespace Aras.Server.LORRELIN
{
    internal sealed record IsConversionTaskExist(string RuleId, string FileId, string FileType) : IAction<bool>;
}
