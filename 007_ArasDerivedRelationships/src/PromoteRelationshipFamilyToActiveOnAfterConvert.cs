/*
 * Runs after a conversion and promotes the item described by the conversion task's user data to
 * the Active relationship family state. Main wraps the request item from inDom in a ConversionTask
 * and parses its UserData as AML into an Item. It then uses that item's id and type for a
 * PromoteItemByIdList action run under the dr_AccessControlDaemon identity. Finally it copies
 * inDom into outDom, so the response echoes the request.
 */
using Aras.ConversionFramework.Models;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using System;
using System.Diagnostics;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Lifecycle.Abstractions.Internal.ItemPromotion;
using Aras.ConversionFramework.Converter;
using Aras.DerivedRelationships.BusinessLogic;
using Aras.IOM;
using Aras.Server.Core.Exceptions.SnapshotExceptions;
using Aras.Server.Security;

namespace Aras.DerivedRelationships
{
  internal sealed class PromoteRelationshipFamilyToActiveOnAfterConvert : IInternalMethod
  {
    private readonly Innovator _innovator;
    private readonly ISecurityPermissions _securityPermissions;
    private readonly IErrorLookup _errorLookup;
    private readonly IActionProcessor _actionProcessor;

    public PromoteRelationshipFamilyToActiveOnAfterConvert(IServerConnection iomConnection, ISecurityPermissions secPermissions, IErrorLookup errorLookup, IActionProcessor actionProcessor)
    {
      _innovator = IomFactory.CreateInnovator(iomConnection);
      _securityPermissions = secPermissions;
      _errorLookup = errorLookup;
      _actionProcessor = actionProcessor;
    }

    public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
    {
      if (inDom == null)
      {
        throw new ArgumentNullException(nameof(inDom));
      }

      if (outDom == null)
      {
        throw new ArgumentNullException(nameof(outDom));
      }

      // Both documents are checked first, so a null argument fails before any item is read or
      // promoted.
      ConversionTask conversionTask = CreateConversionTask(inDom);
      Item generateRelationshipsItemCommand = ExtractUserDataAsItem(conversionTask);

      TryPromoteToActive(generateRelationshipsItemCommand);

      // The echo happens whether or not the promotion succeeded, as long as no exception escaped.
      outDom.LoadXml(inDom.OuterXml);
    }

    private Item ExtractUserDataAsItem(IConversionTask conversionTask)
    {
      var userData = conversionTask.UserData;
      var item = _innovator.newItem();
      item.loadAML(userData);
      return item;
    }

    private ConversionTask CreateConversionTask(XmlDocument inDom)
    {
      var requestItemNode = Soap.GetNotNullRequestItem(inDom, _errorLookup);
      var item = _innovator.newItem();
      item.dom = inDom;
      item.node = requestItemNode;
      var conversionTask = new ConversionTask {Item = item};
      return conversionTask;
    }

    /// <summary>
    /// Only InnovatorServerException errors that are not snapshot isolation problems are caught,
    /// traced and turned into false. A snapshot isolation failure fails the filter and propagates
    /// to Main's caller, as does any exception of another type.
    /// </summary>
    private bool TryPromoteToActive(Item generateRelationshipsItemCommand)
    {
      var itemId = generateRelationshipsItemCommand.getID();
      var itemType = generateRelationshipsItemCommand.getType();
      var state = RelationshipFamilyLifeCycleState.Active;

      try
      {
        Identity accessControlDaemonIdentity = Identity.GetByName("dr_AccessControlDaemon");
        // The grant is disposed when Process returns or throws, so the daemon identity covers only
        // this single action.
        using (_securityPermissions.GrantIdentity(accessControlDaemonIdentity))
        {
          _actionProcessor.Process(new PromoteItemByIdList(itemType, itemId, state, "Promoted automatically."));
        }
      }
      catch (InnovatorServerException ex) when (!ex.IsSnapshotIsolationLevelProblem())
      {
        Trace.WriteLine(FormattableString.Invariant($"Auto promote to {state} has been failed. Exception: {ex}"));
        return false;
      }

      return true;
    }
  }
}
