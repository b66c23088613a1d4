/*
 * Promotes one dr_RelationshipFamily item to the state named in its context, running the promotion
 * under the dr_AccessControlDaemon identity rather than the caller's. Execute wraps the id and
 * state in a PromoteItemByIdList action with a fixed comment and hands it to the action processor.
 */
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using System;
using Aras.Mediator;
using Aras.Server.Lifecycle.Abstractions.Internal.ItemPromotion;
using Aras.Server.Security;

namespace Aras.DerivedRelationships
{
  internal sealed class PromoteDerivedRelationshipsFamilyCommand : ICommand<PromoteDerivedRelationshipsFamilyContext>
  {
    private const string RelationshipFamilyItemTypeName = "dr_RelationshipFamily";
    private readonly ISecurityPermissions _securityPermissions;
    private readonly IActionProcessor _actionProcessor;

    public PromoteDerivedRelationshipsFamilyCommand(ISecurityPermissions securityPermissions, IActionProcessor actionProcessor)
    {
      _securityPermissions = securityPermissions;
      _actionProcessor = actionProcessor;
    }

    public void Execute(PromoteDerivedRelationshipsFamilyContext context)
    {
      if (context == null)
      {
        throw new ArgumentNullException(nameof(context));
      }

      Identity identity = Identity.GetByName("dr_AccessControlDaemon");
      // The grant is disposed at the end of the using block, so the elevated identity ends even if
      // Process throws.
      using (_securityPermissions.GrantIdentity(identity))
      {
        _actionProcessor.Process(new PromoteItemByIdList(RelationshipFamilyItemTypeName, context.RelationshipFamilyId, context.State, "Promoted automatically."));
      }
    }
  }
}
