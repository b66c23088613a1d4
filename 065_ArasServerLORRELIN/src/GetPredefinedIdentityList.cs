/*
 * Serves as the entry point of an internal server method. It wraps the input and output documents
 * in a GetPredefinedIdentityListAction, hands that to the action processor and does not use
 * eventData.
 */
using System.Xml;
using Aras.Server.Core;
using Aras.Mediator;

namespace Aras.Server.LORRELIN;

internal class GetPredefinedIdentityList: IInternalMethod
{
  private readonly IActionProcessor _actionProcessor;

  public GetPredefinedIdentityList(IActionProcessor actionProcessor)
  {
    _actionProcessor = actionProcessor;
  }

  void IInternalMethod.Main(XmlDocument inDom, XmlDocument outDom, object eventData)
  {
    _actionProcessor.Process(new GetPredefinedIdentityListAction(inDom, outDom));
  }
}
