/*
 * Builds the client-side description of one ItemType. An AML query, extended by x-properties and
 * relationship types, is run through GetItem_Implementation. The response item is then marked when
 * the user's identities differ between the session and the database. Finally, the relationships
 * tabbar XML produced by a GenerateRelationshipsTabbar action is attached to it as a property.
 */
using System;
using System.Linq;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Client.Abstractions.Internal;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Security;

namespace Aras.Server.Client.SoapActions
{
  internal sealed class GetItemTypeForClientImplementationHandler : IActionHandler<GetItemTypeForClientImplementation, XmlElement>
  {
    private readonly IErrorLookup _errorLookup;
    private readonly ICacheIdentity _cacheIdentity;
    private readonly IDatabase _database;
    private readonly Core.Abstractions.Internal.IGetItem _getItem;
    private readonly ILogonUserInfo _logonUserInfo;
    private readonly IXProperties _xProperties;
    private readonly ISecurityPermissions _secPermissions;
    private readonly IActionProcessor _actionProcessor;

    public GetItemTypeForClientImplementationHandler(
      IErrorLookup errorLookup,
      ICacheIdentity cacheIdentity,
      IDatabase database,
      Core.Abstractions.Internal.IGetItem getItem,
      ILogonUserInfo logonUserInfo,
      IXProperties xProperties,
      ISecurityPermissions secPermissions,
      IActionProcessor actionProcessor)
    {
      _actionProcessor = actionProcessor;
      _errorLookup = errorLookup;
      _cacheIdentity = cacheIdentity;
      _database = database;
      _getItem = getItem;
      _logonUserInfo = logonUserInfo;
      _xProperties = xProperties;
      _secPermissions = secPermissions;
    }

    public XmlElement Invoke(GetItemTypeForClientImplementation action)
    {
      // The query AML is assembled from the requested id, any x-property extensions and the
      // relationship type fragment.
      string xProperties = _xProperties.ExtendGetItemTypeForClientByXProperties();
      string relationshipTypeGenerator = Core.GetItemInternal.GetRelationshipTypeAml(string.Empty, string.Empty);
      string itemTypeForClientAml = Core.ItemTypeForClientAmlGenerator.Generate(action.Id, xProperties, relationshipTypeGenerator);

      XmlDocument docInput = Core.BaseXml.CreateNewXMLDocument(itemTypeForClientAml);
      XmlDocument docOutput = Core.BaseXml.CreateNewXMLDocument();

      _getItem.GetItem_Implementation(docInput.DocumentElement, true, 0, 3, true, docOutput);
      // Any SOAP fault in the GetItem response is thrown as an InnovatorServerException instead of
      // being returned.
      if (Core.Soap.HasAnyFault(docOutput))
        throw new Core.InnovatorServerException(docOutput);

      XmlElement output = Core.Soap.GetNotNullResponseItem(docOutput, _errorLookup);

      IdentitiesManager identityManager =
              IdentitiesManager.Create(_database.InnDatabase, _cacheIdentity, _logonUserInfo.ArasUserId);

      // The lists differ if their counts differ or if any database identity is missing from the
      // session list. For example, database {A, B} and session {A, C} have equal counts, but B is
      // missing, so the flag is set.
      bool identitiesAreDifferent = identityManager.AllIdentitiesList.Count != _secPermissions.CurrentUserIdentitiesList.Count ||
                                    !identityManager.AllIdentitiesList.All(identity => _secPermissions.CurrentUserIdentitiesList.Contains(identity));

      if(identitiesAreDifferent)
        output.SetAttribute("hack_for_different_identities_in_session_and_db", "1");

      XmlDocument inpRelGridDom = Core.BaseXml.CreateNewXMLDocument();
      XmlDocument outRelGridDom = Core.BaseXml.CreateNewXMLDocument();
      inpRelGridDom.LoadXml("<Item/>");
      // The tabbar request names the ItemType by the name property read from the response item.
      inpRelGridDom.DocumentElement.SetAttribute("type", Core.BaseXml.GetNodeElement(output, "name"));

      _actionProcessor.Process(new GenerateRelationshipsTabbar(inpRelGridDom, outRelGridDom));
      // Picks the first grandchild of the SOAP Body, accepting either the envelope namespace or
      // none. When nothing is found, the item is returned without relationships_tabbar_xml.
      XmlNode node = outRelGridDom.SelectSingleNode("/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*/*");
      if (node != null)
      {
        Core.XmlItem.SetItemProperty(output, "relationships_tabbar_xml", node.OuterXml);
      }

      return output;
    }
  }
}
