/*
 * Rejects promoting a domain definition to Active unless the relationship family it references is
 * itself Active. Main selects transitions whose target state is exactly "Active". For each item
 * id, CheckDerivedRelationshipFamilyStateBeforePromote reads the definition's
 * dr_relationshipfamily_id, loads that family's state and throws a localized server error if the
 * state is anything else.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.IOM;

namespace Aras.DerivedRelationships
{
  internal sealed class PreventPromoteIfDrfInactive : IInternalMethod
  {
    private readonly Innovator _innovator;
    private readonly IErrorLookup _errorLookup;

    public PreventPromoteIfDrfInactive(IServerConnection iomConnection, IErrorLookup errorLookup)
    {
      _innovator = IomFactory.CreateInnovator(iomConnection);
      _errorLookup = errorLookup;
    }

    public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
    {
      // Null or other event payloads are ignored.
      if (eventData is not OnBeforePromoteEventArgs args)
      {
        return;
      }

      args.ItemTransitions.Where(i => IsPromoteToActive(i.Value))
                          .Select(p => p.Key)
                          .ToList()
                          .ForEach(CheckDerivedRelationshipFamilyStateBeforePromote);
    }

    private static bool IsPromoteToActive(LifeCycleTransitionInfo info) => string.Equals(info.ToState.Name, "Active", StringComparison.Ordinal);

    private void CheckDerivedRelationshipFamilyStateBeforePromote(string id)
    {
      Item domainDefinition = _innovator.newItem("dac_DomainDefinition", "get");
      domainDefinition.setID(id);
      domainDefinition.setAttribute("select", "id, dr_relationshipfamily_id, name");
      domainDefinition = domainDefinition.apply();

      Item relationshipFamily = _innovator.newItem("dr_RelationshipFamily", "get");
      // The family lookup depends on the fetch above, because the family id comes from the
      // definition's stored reference rather than from the event.
      relationshipFamily.setID(domainDefinition.getProperty("dr_relationshipfamily_id"));
      relationshipFamily.setAttribute("select", "id, state, name");
      relationshipFamily = relationshipFamily.apply();

      // The check is case-sensitive. A family in "Preliminary", or one with no state read back,
      // fails it, and the message is formatted with the definition name first and then the family
      // name.
      if (!string.Equals(relationshipFamily.getProperty("state"), "Active", StringComparison.Ordinal))
      {
        throw new InnovatorServerException(string.Format(CultureInfo.InvariantCulture, _errorLookup.Lookup("dac_PromoteWithInactiveDRF"), domainDefinition.getProperty("name"), relationshipFamily.getProperty("name")));
      }
    }
  }
}
