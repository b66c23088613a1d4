using System.Diagnostics.CodeAnalysis;
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.LORRELIN
{
    /// <summary>
    /// Takes no arguments; the answer comes from the World identity's LORRELIN preference.
    /// </summary>
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global", Justification = "This record is instantiated by the mediator.")]
    internal sealed record GetUseLegacy3DViewFiles
    (
    ) : IAction<bool>;
}
