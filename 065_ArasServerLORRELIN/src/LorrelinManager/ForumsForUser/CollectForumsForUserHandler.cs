/*
 * Gathers the active forums a user can see and returns them as one SOAP result. The user's
 * identities are fetched and quoted to find MyBookmarks forums owned by any of them. When
 * identities exist, two more queries fetch Regular forums: those shared with or marked must-view
 * by those identities, and those shared with them where want-view is the user's alias identity.
 * All hits are merged, an empty merge raises a fault, and duplicates by id are removed before the
 * nodes are imported into a new envelope.
 */
#nullable disable

using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Lorrelin.LorrelinManager.ForumsForUser
{
  internal sealed class CollectForumsForUserHandler : IActionHandler<CollectForumsForUser, XmlDocument>
  {
    private readonly IErrorLookup _errorLookup;
    private readonly IActionProcessor _actionProcessor;

    public CollectForumsForUserHandler( IErrorLookup errorLookup, IActionProcessor actionProcessor )
    {
      this._errorLookup = errorLookup;
      _actionProcessor = actionProcessor;
    }

    public XmlDocument Invoke( CollectForumsForUser action )
    {
      string userId = action.UserId;
      // With the shown identities handler, a faulted call yields an empty list. Otherwise the list
      // has at least one entry, since splitting even an empty string gives one.
      List<string> identities = this._actionProcessor.Process<List<string>>( new GetUserIdentities( userId ) );
      List<XmlNode> xmlNodeList1 = new List<XmlNode>();

      // Gives a quoted, comma-separated list such as 'a', 'b' for the owned_by_id in condition.
      string stringForRequest = this._actionProcessor.Process<string>( new GetStringForRequest( identities ) );
      string request1 = $"<Item type=\"Forum\" action=\"get\" levels=\"1\"><forum_type>MyBookmarks</forum_type><owned_by_id condition=\"in\">{stringForRequest}</owned_by_id><state>Active</state></Item>";
      xmlNodeList1.AddRange( this._actionProcessor.Process<IEnumerable<XmlNode>>( new GetItemNodesByRequest( request1 ) ) );
      // The two Regular forum queries run only when some identity was found.
      if ( identities.Count >= 1 )
      {
        string join = string.Join( ",", identities );
        // ForumSharedWith and ForumMustViewBy are filtered by the identity list. The other
        // relationship types are fetched unfiltered.
        string request2 = $"<Item type=\"Forum\" action=\"get\" levels=\"1\"><forum_type>Regular</forum_type><state>Active</state><Relationships><Item type=\"ForumSharedWith\" action=\"get\"><shared_with_id condition=\"in\">{join}</shared_with_id></Item><Item type=\"ForumMustViewBy\" action=\"get\"><must_view_id condition=\"in\">{join}</must_view_id></Item><Item type=\"ForumWantViewBy\" action=\"get\" /><Item type=\"ForumItem\" action=\"get\" /><Item type=\"ForumSearch\" action=\"get\" /><Item type=\"ForumMessageGroup\" action=\"get\" /></Relationships></Item>";
        xmlNodeList1.AddRange( this._actionProcessor.Process<IEnumerable<XmlNode>>( new GetItemNodesByRequest( request2 ) ) );
        // The alias identity id is compared with eq against want_view_id in the third query.
        string str = this._actionProcessor.Process<string>( new GetUserIsAliasIdentityId( userId ) );
        string request3 = $"<Item type=\"Forum\" action=\"get\" levels=\"1\"><forum_type>Regular</forum_type><state>Active</state><Relationships><Item type=\"ForumSharedWith\" action=\"get\"><shared_with_id condition=\"in\">{join}</shared_with_id></Item><Item type=\"ForumMustViewBy\" action=\"get\" /><Item type=\"ForumWantViewBy\" action=\"get\"><want_view_id condition=\"eq\">{str}</want_view_id></Item><Item type=\"ForumItem\" action=\"get\" /><Item type=\"ForumSearch\" action=\"get\" /><Item type=\"ForumMessageGroup\" action=\"get\" /></Relationships></Item>";
        xmlNodeList1.AddRange( this._actionProcessor.Process<IEnumerable<XmlNode>>( new GetItemNodesByRequest( request3 ) ) );
      }

      // Raised only when all queries together return nothing, using the GetItem_NoItemsFound fault
      // code.
      if ( xmlNodeList1.Count == 0 )
        throw new InnovatorServerException( FaultCodes.GetItem_NoItemsFound, string.Format( CultureInfo.InvariantCulture, this._errorLookup.Lookup( "LORRELIN_FailedGetForumsNoForumsFound" ), (object) userId ) );
      // GroupBy keeps groups in order of first appearance, and First keeps the earliest node. A
      // forum returned by both the bookmark and a Regular query is therefore kept in its bookmark
      // form.
      List<XmlNode> list = xmlNodeList1.GroupBy<XmlNode, string>( ( Func<XmlNode, string> ) ( forumNode => forumNode.Attributes.GetNamedItem( "id" ).Value ) ).Select<IGrouping<string, XmlNode>, XmlNode>( ( Func<IGrouping<string, XmlNode>, XmlNode> ) ( group => group.First<XmlNode>() ) ).ToList<XmlNode>();
      XmlDocument xmlDocument = BaseXml.CreateNewXMLDocument();
      XmlDocument doc = xmlDocument;
      Soap.MakeBordersImplementation( doc );
      // Each kept forum node is imported under this Result element.
      XmlNode xmlNode = xmlDocument.SelectSingleNode( "/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/Result" );
      foreach ( XmlNode src in list )
        BaseXml.ImportNode( (XmlNode) (XmlElement) src, doc, xmlNode );
      return xmlDocument;
    }
  }
}
