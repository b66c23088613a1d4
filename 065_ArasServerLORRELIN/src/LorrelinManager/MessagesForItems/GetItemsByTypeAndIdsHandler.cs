/*
 * Turns a type-to-ids map into one AML request holding a get Item per type, applies it, and
 * returns the server's response document. A failure while applying is rethrown as an
 * InnovatorServerException whose text comes from the error lookup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Security;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Lorrelin.LorrelinManager.MessagesForItems
{
    internal sealed class GetItemsByTypeAndIdsHandler : IActionHandler<GetItemsByTypeAndIds, XmlDocument>
    {
        private readonly IApplyAml _applyAml;
        private readonly IErrorLookup _errorLookup;

        public GetItemsByTypeAndIdsHandler(IApplyAml applyAml, IErrorLookup errorLookup)
        {
            _applyAml = applyAml;
            _errorLookup = errorLookup;
        }

        public XmlDocument Invoke(GetItemsByTypeAndIds action)
        {
            Dictionary<string, ArrayList> items = action.Items;
            XmlDocument tempDoc = BaseXml.CreateNewXMLDocument();
            string getitemsAml = "<AML>\r\n";
            foreach (KeyValuePair<string, ArrayList> pair in items)
            {
                // Each pass appends one line. For example, Part with ids 1 and 2 gives <Item
                // type='Part' idlist='1,2' action='get'/>. Escape keeps quotes or ampersands in a
                // type or id from breaking the XML.
                getitemsAml = string.Format(
                    CultureInfo.InvariantCulture,
                    "{0}<Item type='{1}' idlist='{2}' action='get'/>\r\n",
                    getitemsAml,
                    SecurityElement.Escape(pair.Key),
                    SecurityElement.Escape(string.Join(",", pair.Value.ToArray())));
            }
            getitemsAml += "</AML>";


            // An empty map still yields a well-formed AML element with no Item children.
            tempDoc.LoadXml(getitemsAml);
            var resultDoc = BaseXml.CreateNewXMLDocument();
            try
            {
                _applyAml.Apply(tempDoc, resultDoc);
            }
            catch (Exception ex)
            {
                // The lookup text is used as a format string, with the caught exception's message
                // as its only argument.
                throw new InnovatorServerException(string.Format(
                    CultureInfo.InvariantCulture,
                    _errorLookup.Lookup("LORRELIN_CouldntCheckPermissionsForItems"),
                    ex.Message));
            }
            return resultDoc;
        }


    }
}
