/*
 * Blocks promoting relationship families to Preliminary while an Active domain definition still
 * references them. Main keeps only transitions whose target state is Preliminary and passes each
 * item id to CompilePermissionItemsForDomainDefinition. That method loads the family, queries
 * dac_DomainDefinition items by that family id and the Active state, and throws a localized server
 * error when any match.
 */
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using Aras.IOM;

namespace Aras.DerivedRelationships
{
  internal sealed class PreventPromoteIfDacActive : IInternalMethod
  {
    private readonly Innovator _innovator;
    private readonly IErrorLookup _errorLookup;

    public PreventPromoteIfDacActive(IServerConnection serverConnection, IErrorLookup errorLookup) : this(IomFactory.CreateInnovator(serverConnection), errorLookup)
    {
    }

    public PreventPromoteIfDacActive(Innovator innovator, IErrorLookup errorLookup)
    {
      _innovator = innovator;
      _errorLookup = errorLookup;
    }

    public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
    {
      // Any other event payload, including null, makes the method a no-op.
      if (eventData is not OnBeforePromoteEventArgs args)
      {
        return;
      }

      // ItemTransitions maps item ids to transitions. ToList materializes the ids so List.ForEach
      // can run the check, and the first id that throws stops the checks for the rest.
      args.ItemTransitions.Where(i => IsPromoteToPreliminary(i.Value))
                          .Select(p => p.Key)
                          .ToList()
                          .ForEach(CompilePermissionItemsForDomainDefinition);
    }

    private void CompilePermissionItemsForDomainDefinition(string id)
    {
      Item relationshipFamily = _innovator.newItem("dr_RelationshipFamily", "get");
      relationshipFamily.setID(id);
      relationshipFamily.setAttribute("select", "id, name");
      relationshipFamily = relationshipFamily.apply();

      Item permissionRequest = _innovator.newItem("dac_DomainDefinition", "get");
      permissionRequest.setProperty("dr_relationshipfamily_id", relationshipFamily.getID());
      permissionRequest.setAttribute("select", "id, name");
      permissionRequest.setProperty("state", "Active");
      permissionRequest = permissionRequest.apply();

      // Example: one Active domain definition referencing the family gives a count of 1, so the
      // error is raised with the family and definition names. Zero matches let the method return
      // normally.
      if (permissionRequest.getItemCount() > 0)
      {
        throw new InnovatorServerException(string.Format(CultureInfo.InvariantCulture, _errorLookup.Lookup("dr_PromoteWithActiveDAC"), relationshipFamily.getProperty("name"), permissionRequest.getProperty("name")));
      }
    }

    /// <summary>
    /// The comparison is ordinal, so "preliminary" in another case does not count as this
    /// transition.
    /// </summary>
    private static bool IsPromoteToPreliminary(LifeCycleTransitionInfo info) => string.Equals(info.ToState.Name, "Preliminary", StringComparison.Ordinal);
  }
}
