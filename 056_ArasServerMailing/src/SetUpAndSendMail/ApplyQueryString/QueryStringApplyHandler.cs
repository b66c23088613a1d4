/*
 * Fills in an email's HTML body, plain body and subject templates by running substitutions against
 * an AML context. When a query string is given, it is first substituted against the triggering
 * item and then executed as AML, and its result items become the context. Without a query string,
 * the item alone is the context. A fault from executing the query raises an
 * InnovatorServerException instead of returning partly filled text.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using System.Xml;

namespace Aras.Server.Mailing.SetUpAndSendMail.ApplyQueryString
{
    internal sealed class QueryStringApplyHandler : IActionHandler<QueryStringApply, (string htmlBody, string plainBody, string subject)>
    {
        private readonly IErrorLookup _errorLookup;
        private readonly ITransformation _transformation;
        private readonly IApplyAml _applyAml;

        public QueryStringApplyHandler(IErrorLookup errorLookup, ITransformation transformation, IApplyAml applyAml)
        {
            _errorLookup = errorLookup;
            _transformation = transformation;
            _applyAml = applyAml;
        }

        public (string htmlBody, string plainBody, string subject) Invoke(QueryStringApply action)
        {
            string queryString = action.queryString;
            string htmlBody = action.htmlBody;
            string plainBody = action.plainBody;
            string subject = action.subject;
            XmlElement item = action.item;

            XmlDocument tempDom = Core.BaseXml.CreateNewXMLDocument();
            // The query string may refer to the item's properties, so it is expanded first against
            // an AML document holding a copy of the item.
            if (!string.IsNullOrEmpty(queryString))
            {
                tempDom.LoadXml("<AML />");
                tempDom.DocumentElement.AppendChild(tempDom.ImportNode(item, true));
                queryString = _transformation.Substitution(queryString, true, "AML", tempDom.DocumentElement);
            }

            // LoadXml replaces the whole document, discarding the first-phase copy so the context
            // starts empty. A query string that substitution turned empty falls through to the
            // else branch.
            tempDom.LoadXml("<AML />");
            if (!string.IsNullOrEmpty(queryString))
            {
                XmlDocument tempInDom = Core.BaseXml.CreateNewXMLDocument();
                XmlDocument tempOutDom = Core.BaseXml.CreateNewXMLDocument();
                tempInDom.LoadXml("<AML>" + queryString + "</AML>");
                _applyAml.Apply(tempInDom, tempOutDom);

                if (Core.Soap.HasNonZeroFault(tempOutDom))
                    throw new InnovatorServerException(_errorLookup.Lookup("SendEmail_ApplyQStringFailed"));

                // Every returned item is copied into the context, so a query yielding three items
                // gives the templates three Item children to draw on.
                foreach (XmlElement node in tempOutDom.SelectNodes("//Result/Item"))
                    tempDom.DocumentElement.AppendChild(tempDom.ImportNode(node, true));
            }
            else
                tempDom.DocumentElement.AppendChild(tempDom.ImportNode(item, true));

            // Empty or null templates are returned exactly as given.
            if (!string.IsNullOrEmpty(htmlBody))
                htmlBody = _transformation.Substitution(htmlBody, true, "AML", tempDom.DocumentElement);

            if (!string.IsNullOrEmpty(plainBody))
                plainBody = _transformation.Substitution(plainBody, true, "AML", tempDom.DocumentElement);

            if (!string.IsNullOrEmpty(subject))
                subject = _transformation.Substitution(subject, true, "AML", tempDom.DocumentElement);

            return (htmlBody, plainBody, subject);
        }
    }

}
