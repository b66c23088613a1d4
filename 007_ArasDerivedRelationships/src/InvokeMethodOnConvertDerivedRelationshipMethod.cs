/*
 * Entry point for the derived relationship OnConvert call: it sets up the conversion task from the
 * request, passes it to the handler that starts the method call in the background, then copies the
 * setup's response into the SOAP body of outDom.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Conversion.Activities;
using Aras.Server.Core;

namespace Aras.DerivedRelationships;

internal class InvokeMethodOnConvertDerivedRelationshipMethod : IInternalMethod
{
    private readonly IActionProcessor _actionProcessor;

    public InvokeMethodOnConvertDerivedRelationshipMethod(IActionProcessor actionProcessor)
    {
        _actionProcessor = actionProcessor;
    }

    void IInternalMethod.Main(XmlDocument inDom, XmlDocument outDom, object eventData)
    {
        var (ctask, responseNode) = this._actionProcessor.Process(new InvokeStandardConverterSetUp(inDom, outDom));
        this._actionProcessor.Process(new InvokeMethodOnConvertDerivedRelationship(ctask));
        Soap.MakeBordersImplementation(outDom).AppendChild(outDom.ImportNode(responseNode, true));
    }
}
