/*
 * Exposes Core.Soap.GetNotNullRequestItem as a mediator action. It returns the request Item
 * element found in the action's document and passes along the injected error lookup the core
 * helper takes.
 */
using System;
using System.Xml;
using Aras.Mediator;

namespace Aras.Server.Client.SoapActions;

#pragma warning disable CA1812 // Suppress "Type 'GetNotNullRequestItemHandler' is an internal class that is apparently never instantiated."
internal sealed class GetNotNullRequestItemHandler : IActionHandler<Abstractions.Internal.GetNotNullRequestItem, XmlElement>
{
    private readonly Core.Abstractions.Internal.IErrorLookup _errorLookup;

    public GetNotNullRequestItemHandler(Core.Abstractions.Internal.IErrorLookup errorLookup)
    {
        _errorLookup = errorLookup;
    }

    public XmlElement Invoke(Abstractions.Internal.GetNotNullRequestItem action)
    {
        return Core.Soap.GetNotNullRequestItem(action.Dom, _errorLookup);
    }
}
#pragma warning restore CA1812
