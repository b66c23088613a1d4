/*
 * Server method entry point that wraps the request and response documents in a
 * ResolveTargetedUsersAfterUpdateAction and hands it to the action processor. eventData is
 * ignored.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.LORRELIN;

internal class ResolveTargetedUsersAfterUpdate : IInternalMethod
{
  private readonly IActionProcessor _actionProcessor;

  public ResolveTargetedUsersAfterUpdate(IActionProcessor actionProcessor)
  {
    this._actionProcessor = actionProcessor;
  }

  void IInternalMethod.Main(XmlDocument inDom, XmlDocument outDom, object eventData)
  {
    this._actionProcessor.Process((IAction) new ResolveTargetedUsersAfterUpdateAction(inDom, outDom));
  }
}
