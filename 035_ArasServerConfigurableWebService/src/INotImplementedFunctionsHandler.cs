/*
 * Declares checks that refuse OData features the web service does not handle, such as $count with
 * paging, parameter aliases, or $expand in data-changing requests. Each check returns nothing, so
 * a refusal can reach the caller only through what it throws.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Aras.Server.OData;
using Microsoft.AspNetCore.Http;
using Microsoft.OData;
using Microsoft.OData.UriParser;

namespace Aras.Server.ConfigurableWebServices;

internal interface INotImplementedFunctionsHandler
{
    void CheckExpandFunctionWithCountAndRefOptions(IQueryOptions queryOptions);
    /// <summary>
    /// This check and the two after it work on the text of an OData exception's message rather than
    /// on a parsed query.
    /// </summary>
    void CheckForNotImplementedBinaryFilterOperations(string odataExceptionMessage);
    void CheckForFilterFunctionWithItLiteral(string odataExceptionMessage);
    void CheckForRootLiteral(string odataExceptionMessage);
    void CheckForParameterAliases(Microsoft.OData.ODataUri odataUri);
    void CheckForCountWithPaging(IODataRules odataRules);
    void CheckForDeletePrimitiveProperty(ODataPath odataPath, string requestMethod);
    void CheckForRequestWithRefLastSegment(ODataUri odataUri, string requestMethod);
    void CheckForOrderByWithFilters(ODataUri odataUri);
    void CheckForExpandQueryOptionInDataModificationRequest(IQueryOptions queryOptions, string requestMethod);
    void CheckIfAnyQueryOptionIsPresentedInMethodRequest(IQueryOptions queryOptions);
    /// <summary>
    /// Unlike the others, this check also reads the request headers.
    /// </summary>
    void CheckForExpandWithPagingOptionsForCollection(ODataPath oDataPath, IQueryOptions queryOptions, NameValueCollection headers);
}
