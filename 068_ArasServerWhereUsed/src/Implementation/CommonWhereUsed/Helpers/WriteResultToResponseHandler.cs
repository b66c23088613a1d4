/*
 * Splices the serialized where-used tree into the SOAP response. A placeholder is written into the
 * element returned by Soap.MakeBordersImplementation, and the document is serialized and split at
 * that placeholder. It is then reloaded with result.ToString(true) between the two halves.
 */
using System;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.WhereUsed.Abstractions.Internal.Implementation.CommonWhereUsed.Helpers;


namespace Aras.Server.WhereUsed.Implementation.CommonWhereUsed.Helpers
{
    internal sealed class WriteResultToResponseHandler : IActionHandler<WriteResultToResponse>
    {
        public void Invoke(WriteResultToResponse action)
        {
            var resultDom = action.ResponseDom;
            var result = action.Root;

            Soap.MakeBordersImplementation(resultDom).InnerText = "{ResultDivider}";
            var whereUsedResultChildsDom = resultDom.OuterXml;
            var whereUsedResultMetadataDom = resultDom.OuterXml;
            whereUsedResultMetadataDom = whereUsedResultMetadataDom.Substring(0, whereUsedResultMetadataDom.IndexOf("{ResultDivider}", StringComparison.Ordinal));
            // Example: "<a><b>{ResultDivider}</b></a>" splits into "<a><b>" and "</b></a>"; the
            // suffix starts at the prefix length plus the marker length.
            whereUsedResultChildsDom = whereUsedResultChildsDom.Substring(whereUsedResultMetadataDom.Length + "{ResultDivider}".Length);

            resultDom.LoadXml(string.Join(string.Empty,
                whereUsedResultMetadataDom,
                result.ToString(true),
                whereUsedResultChildsDom));
        }
    }
}
