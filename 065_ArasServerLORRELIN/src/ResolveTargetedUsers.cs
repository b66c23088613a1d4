/*
 * Works out which users a conversion task's user data targets. ResolveTargetedUsers is the server
 * method entry point and only forwards the request and response documents as a
 * ResolveTargetedUsersAction. The handler parses the user_data XML, gathers identity ids from two
 * lookups and serializes the resolved users. It then saves the enriched data both to the task and
 * to the echoed request.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Aras.Mediator;
using Aras.Mediator.Autofac;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Newtonsoft.Json;

namespace Aras.Server.LORRELIN {
  internal class ResolveTargetedUsers:IInternalMethod
  {
    private readonly IActionProcessor _actionProcessor;

    public ResolveTargetedUsers(IActionProcessor actionProcessor)
    {
      _actionProcessor = actionProcessor;
    }

    void IInternalMethod.Main(XmlDocument inDom, XmlDocument outDom, object eventData) =>
      _actionProcessor.Process(new ResolveTargetedUsersAction(inDom, outDom));
  }

  internal sealed class ResolveTargetedUsersHandler: IActionHandler<ResolveTargetedUsersAction>
  {
    private readonly IErrorLookup _errorLookup;
    private readonly IActionProcessor _actionProcessor;

    public ResolveTargetedUsersHandler(
      IErrorLookup errorLookup,
      IActionProcessor actionProcessor)
    {
      _errorLookup = errorLookup;
      _actionProcessor = actionProcessor;
    }

    public void Invoke(ResolveTargetedUsersAction action)
    {
      var inDom = action.InDom;
      var outDom = action.OutDom;

      var requestItem = Soap.GetNotNullRequestItem(inDom, _errorLookup);
      var userData = XmlItem.GetItemProperty(requestItem, "user_data");

      // A missing or empty user_data property stops processing with the localized
      // LORRELIN_NoDataFound message.
      if (string.IsNullOrEmpty(userData))
      {
        throw new InnovatorServerException(_errorLookup.Lookup("LORRELIN_NoDataFound"));
      }

      var userDataDoc = BaseXml.CreateNewXMLDocument();
      userDataDoc.LoadXml(userData);
      var userDataElement = userDataDoc.DocumentElement;

      var createdById = XmlItem.GetItemProperty(userDataElement, "created_by_id");
      var targetUserIds = _actionProcessor.Process<IList<string>>(new GetTargetIdentities(
        XmlItem.GetItemProperty(userDataElement, "item_id"),
        XmlItem.GetItemProperty(userDataElement, "item_config_id"), createdById));
      
      var aliasIdentityIds = _actionProcessor.Process<IEnumerable<string>>(new GetAliasIdentityFromVisibilityFilter(
        XmlItem.GetItemProperty(userDataElement, "id")));
      // Alias identities are merged with the target identities and duplicates are dropped, so ids
      // [A, B] and [B, C] give [A, B, C].
      targetUserIds = targetUserIds.Concat(aliasIdentityIds).Distinct().ToList();

      string targetUsers;
      if (targetUserIds.Count > 0)
      {
        targetUsers = JsonConvert.SerializeObject(
          _actionProcessor.Process<IList<TargetUser>>(new GetTargetUsers(
            targetUserIds,
            XmlItem.GetItemProperty(userDataElement, "id"),
            createdById)));
      }
      else
      {
        // With no ids the user lookup is skipped and an empty JSON array is stored, so
        // target_users is set in both branches.
        targetUsers = "[]";
      }

      XmlItem.SetItemProperty(userDataElement, "target_users", targetUsers);
      // The enriched fragment is saved to the ConversionTask whose id matches the request item. It
      // is also written back onto the request item so the response carries it.
      _actionProcessor.Process(new UpdateConversionTask(requestItem.GetAttribute("id"), userDataElement.OuterXml));
      XmlItem.SetItemProperty(requestItem, "user_data", userDataElement.OuterXml);

      // The response is a copy of the modified request document.
      outDom.LoadXml(inDom.OuterXml);
    }
  }
}
