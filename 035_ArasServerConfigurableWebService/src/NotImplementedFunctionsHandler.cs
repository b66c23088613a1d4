/*
 * Rejects OData request features the service does not support by throwing NotImplementedException
 * from a set of independent checks; each check returns silently when the request is acceptable.
 * Some checks inspect parsed query options, the ODataUri or the path. Others scan the text of an
 * exception message raised earlier by the OData parser for known markers. The class holds no
 * state, so the checks do not depend on each other, and the first one that throws decides the
 * message.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Aras.Server.OData;
using Microsoft.AspNetCore.Http;
using Microsoft.OData;
using Microsoft.OData.UriParser;

namespace Aras.Server.ConfigurableWebServices
{
internal class NotImplementedFunctionsHandler : INotImplementedFunctionsHandler
{
    public void CheckExpandFunctionWithCountAndRefOptions(IQueryOptions queryOptions)
    {
        CheckExpandFunctionWithCountAndOptions(queryOptions.Expand);
    }

    private static void CheckExpandFunctionWithCountAndOptions(IDictionary<string, IQueryOptions> expandOption)
    {
        // Keys are matched by substring, so any expand key that contains $count or $ref at any
        // position is refused.
        if (expandOption.Keys.Any(key => key.Contains("$count", StringComparison.Ordinal)))
        {
            throw new NotImplementedException("Nested $count option in $expand option is not implemented.");
        }

        if (expandOption.Keys.Any(key => key.Contains("$ref", StringComparison.Ordinal)))
        {
            throw new NotImplementedException("Nested $ref option in $expand option is not implemented.");
        }

        // Recurses into every nested expand that has its own expand, so a $count or $ref key is
        // refused at any depth of nesting.
        expandOption.Values.ToList().ForEach(option =>
        {
            if (option.Expand.Count != 0)
            {
                CheckExpandFunctionWithCountAndOptions(option.Expand);
            }
        });
    }

    public void CheckForNotImplementedBinaryFilterOperations(string odataExceptionMessage)
    {
        // Matches a marker string in the parser's message text and reports that parse failure as
        // an unimplemented binary operator.
        if (odataExceptionMessage.Contains("TypePromotionUtils_GetFunctionSignatures_Binary_UnreachableCodepath", StringComparison.Ordinal))
        {
            throw new NotImplementedException("Query option $filter with specified binary operation is not implemented.");
        }
    }

    public void CheckForFilterFunctionWithItLiteral(string odataExceptionMessage)
    {
        // A "$it/" fragment in the message is taken to mean the $filter used the $it literal.
        if (odataExceptionMessage.Contains("$it/", StringComparison.Ordinal))
        {
            throw new NotImplementedException("Query option $filter with $it literal is not implemented.");
        }
    }

    public void CheckForRootLiteral(string odataExceptionMessage)
    {
        if (odataExceptionMessage.Contains("'$root'", StringComparison.Ordinal))
        {
            throw new NotImplementedException("Literal $root is not implemented.");
        }
    }

    public void CheckForParameterAliases(Microsoft.OData.ODataUri odataUri)
    {
        // A null collection and an empty one both count as having no aliases.
        if (odataUri.ParameterAliasNodes != null && odataUri.ParameterAliasNodes.Count != 0)
        {
            throw new NotImplementedException("Parameter aliases are not implemented.");
        }
    }

    public void CheckForCountWithPaging(IODataRules odataRules)
    {
        var queryOptions = odataRules.QueryOptions;
        if (queryOptions.Count)
        {
            // A Maxpagesize of -1 is treated as no page-size preference. Any other value, or a
            // present skip token, counts as paging.
            if (queryOptions.SkipToken != null || odataRules.Preferences.Maxpagesize != -1)
            {
                throw new NotImplementedException("$count option with paging is not implemented.");
            }
        }
    }

    public void CheckForDeletePrimitiveProperty(ODataPath odataPath, string requestMethod)
    {
        // Only DELETE on a Property/$value path is refused; a DELETE on any other $value path
        // passes this check.
        if (HttpMethods.IsDelete(requestMethod) && odataPath.Last() is ValueSegment && odataPath.SecondLast() is PropertySegment)
        {
            throw new NotImplementedException("Delete action with $value option is not implemented.");
        }
    }

    public void CheckForRequestWithRefLastSegment(ODataUri odataUri, string requestMethod)
    {
        // Plain == is case-sensitive, so only the exact strings "POST" and "PATCH" trigger this
        // check.
        if (requestMethod == HttpMethods.Post || requestMethod == HttpMethods.Patch)
        {
            if (odataUri.Path.LastSegment is NavigationPropertyLinkSegment)
            {
                throw new NotImplementedException($"$ref option for {requestMethod} request is not implemented.");
            }
        }
    }

    public void CheckForOrderByWithFilters(ODataUri odataUri)
    {
        var orderBy = odataUri.OrderBy;
        // Walks the whole ThenBy chain. Every clause must be a plain single-value property access,
        // and a count expression gets its own message.
        while (orderBy != null)
        {
            if (orderBy.Expression is not SingleValuePropertyAccessNode)
            {
                if (orderBy.Expression.Kind == QueryNodeKind.Count)
                {
                    throw new NotImplementedException("Ordering by count is not implemented.");
                }

                throw new NotImplementedException("$orderBy option with filters is not implemented.");
            }

            orderBy = orderBy.ThenBy;
        }
    }

    public void CheckForExpandQueryOptionInDataModificationRequest(IQueryOptions queryOptions, string requestMethod)
    {
        if ((HttpMethods.IsPut(requestMethod) || HttpMethods.IsPatch(requestMethod)) && queryOptions.Expand?.Any() == true)
        {
            throw new NotImplementedException("Query option $expand with data modification operation is not implemented.");
        }
    }

    public void CheckIfAnyQueryOptionIsPresentedInMethodRequest(IQueryOptions queryOptions)
    {
        // The request is refused if it carries any selected property, expand, raw option, orderby,
        // language, filter, ID, or count, or a top or skip other than -1; -1 is treated as an
        // absent top or skip.
        if (queryOptions.Select.SelectProperties.Count > 0 || queryOptions.Expand.Count > 0 || queryOptions.RawQueryOptionsCollection.Count > 0 ||
            !string.IsNullOrWhiteSpace(queryOptions.OrderBy) || !string.IsNullOrWhiteSpace(queryOptions.Language) ||
            queryOptions.Top != -1 || queryOptions.Skip != -1 || queryOptions.Filter != null || queryOptions.ID != null || queryOptions.Count)
        {
            throw new NotImplementedException("Query options for methods are not implemented.");
        }
    }

    public void CheckForExpandWithPagingOptionsForCollection(ODataPath oDataPath, IQueryOptions queryOptions, NameValueCollection headers)
    {
        // Only a path ending in an entity set or navigation segment that also has a non-empty
        // expand is checked further.
        if (!IsExpandForCollection(oDataPath, queryOptions))
        {
            return;
        }

        // Paging counts if any first-level expand has a top or skip, or if the Prefer header asks
        // for a maximum page size. Nested expands below the first level are not inspected here.
        if (ExpandQueryOptionContainsTopOrSkip(queryOptions.Expand) ||
            IsMaxPageSizeSetInHeaders(headers))
        {
            throw new System.NotImplementedException($"$expand option with paging for collection is not implemented.");
        }
    }

    private static bool IsExpandForCollection(ODataPath oDataPath,
        IQueryOptions queryOptions)
    {
        return (oDataPath.LastSegment is EntitySetSegment or NavigationPropertySegment) &&
            queryOptions.Expand.Any();
    }

    private static bool ExpandQueryOptionContainsTopOrSkip(IDictionary<string, IQueryOptions> expandQueryOption)
    {
        return expandQueryOption.Values.Any(queryOption => queryOption.Top != -1 || queryOption.Skip != -1);
    }

    private static bool IsMaxPageSizeSetInHeaders(NameValueCollection headers)
    {
        var preferHeader = headers["Prefer"];
        if (string.IsNullOrEmpty(preferHeader))
        {
            return false;
        }

        const string patternToCheckIfMaxPageSizeIsSetInHeaders =
            @"^.*(odata.maxpagesize=\d+).*$";

        // The pattern matches the preference anywhere in the header, so "return=minimal,
        // odata.maxpagesize=50" matches, while a value with no digits does not.
        return System.Text.RegularExpressions.Regex.IsMatch(preferHeader, patternToCheckIfMaxPageSizeIsSetInHeaders);
    }
}
}
