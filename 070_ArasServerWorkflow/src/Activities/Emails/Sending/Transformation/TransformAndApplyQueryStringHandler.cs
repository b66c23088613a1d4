/*
 * Turns the email's query string into data for templating: it substitutes email item values into
 * the query, runs it through ApplyQueryString, and leaves emailDom as an AML root holding either
 * the query's result items or, with no query, a copy of the email item. It returns the substituted
 * query string.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending.Transformation;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending.Transformation.Query;

namespace Aras.Server.Workflow.Activities.Emails.Sending.Transformation;

internal sealed class TransformAndApplyQueryStringHandler : IActionHandler<TransformAndApplyQueryString, string>
{
    private readonly ITransformation _transformation;
    private readonly IActionProcessor _actionProcessor;

    public TransformAndApplyQueryStringHandler(ITransformation transformation, IActionProcessor actionProcessor)
    {
        _transformation = transformation;
        _actionProcessor = actionProcessor;
    }

    public string Invoke(TransformAndApplyQueryString action)
    {
        var emailDom = action.EmailDom;
        var outDom = action.OutDom;
        var item = action.EmailItem;
        var queryString = action.OriginalQueryString;

        if (!string.IsNullOrEmpty(queryString))
        {
            // The email item is wrapped in an AML root so the substitution can read values from
            // it.
            emailDom.LoadXml("<AML />");
            emailDom.DocumentElement.AppendChild(emailDom.ImportNode(item, true));
            queryString = _transformation.Substitution(queryString, true, "AML", emailDom.DocumentElement);
        }
        // Reloading discards the item copy used for substitution before the final content is
        // added.
        emailDom.LoadXml("<AML />");
        // If substitution produced an empty string, the email item is used, just as when there was
        // no query.
        if (!string.IsNullOrEmpty(queryString))
        {
            _actionProcessor.Process(new ApplyQueryString(queryString, outDom, action.OriginalQueryString));
            // Only Item elements directly under a Result element, anywhere in outDom, are copied
            // into emailDom.
            foreach (XmlElement query in outDom.SelectNodes("//Result/Item"))
            {
                emailDom.DocumentElement.AppendChild(emailDom.ImportNode(query, true));
            }
        }
        else
        {
            emailDom.DocumentElement.AppendChild(emailDom.ImportNode(item, true));
        }

        return queryString;
    }
}
