using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using System.Xml;

namespace Aras.Server.MethodEvaluation
{
    /// <summary>
    /// Represents a request to compile a method based on the provided XML documents.
    /// </summary>
    /// <param name="InDom">The input XML document.</param>
    /// <param name="OutDom">The output XML document.</param>
    [SoapAction("CompileMethod")]
    internal sealed record CompileMethod(XmlDocument InDom, XmlDocument OutDom) : IAction;
}
