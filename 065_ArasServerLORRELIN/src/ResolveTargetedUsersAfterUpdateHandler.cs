/*
 * Runs after an update. When LORRELIN notifications are enabled and the request state holds new
 * mention identities, it reads the item id and creator from the request item, resolves the target
 * users, and queues a notification task for them. The request document is then copied into the
 * response. When notifications are disabled, the handler returns early and outDom is left
 * untouched.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.LORRELIN;

internal sealed class ResolveTargetedUsersAfterUpdateHandler : 
  IActionHandler<ResolveTargetedUsersAfterUpdateAction>
{
  private readonly IContextState _requestState;
  private readonly global::Aras.IOM.Innovator _innovator;
  private readonly IErrorLookup _errorLookup;
  private readonly IActionProcessor _actionProcessor;

  public ResolveTargetedUsersAfterUpdateHandler(
    IContextState requestState,
    IServerConnection serverConnection,
    IErrorLookup errorLookup,
    IActionProcessor actionProcessor)
  {
    this._requestState = requestState;
    // The Innovator is built once per handler over the injected connection. It is used only to
    // wrap the request DOM as an Item.
    this._innovator = new global::Aras.IOM.Innovator(serverConnection);
    this._errorLookup = errorLookup;
    this._actionProcessor = actionProcessor;
  }

  public void Invoke(ResolveTargetedUsersAfterUpdateAction action)
  {
    XmlDocument inDom = action.InDom;
    XmlDocument outDom = action.OutDom;
    if (!this._actionProcessor.Process<bool>((IAction<bool>) new IsLorrelinNotificationEnabled()))
      return;
    string[] mentionIdentities = this._actionProcessor.Process<string[]>((IAction<string[]>) new GetNewMentionIdentities(this._requestState));
    // A null or empty mention list skips resolution, but the request is still copied to the
    // response.
    if (mentionIdentities != null && ((IEnumerable<string>) mentionIdentities).Any<string>())
    {
      global::Aras.IOM.Item doc = this._innovator.newItem();
      doc.dom = inDom;
      // Points the Item at the request's Item node, so getID and getProperty read from the
      // incoming AML.
      doc.node = Soap.GetNotNullRequestItem(inDom, this._errorLookup);
      string itemId = doc.getID();
      string createdById = doc.getProperty("created_by_id");
      IList<TargetUser> targetUsers = this._actionProcessor.Process<IList<TargetUser>>((IAction<IList<TargetUser>>) new GetTargetUsers((IList<string>) mentionIdentities, itemId, createdById));
      // A notification task is queued only when at least one target user was resolved.
      if (((IEnumerable<TargetUser>) targetUsers).Any<TargetUser>())
        this._actionProcessor.Process((IAction) new CreateNotificationTaskForResolveTargetedUsersAfterUpdate(doc, (IEnumerable<TargetUser>) targetUsers));
    }
    // The response becomes a full copy of the request document, including any Item nodes beyond
    // the request item.
    outDom.LoadXml(inDom.OuterXml);
  }
}
