/*
 * Declares turning a request's processing context into a query string. That string is the input
 * ICwsODataRulesProvider.GetODataRules takes alongside the context, so the mapper runs before the
 * rules are made.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using Aras.Server.ConfigurableWebServices.Models;
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;
using Aras.Server.OData;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.OData.UriParser;

namespace Aras.Server.ConfigurableWebServices;

internal interface ICwsQueryMapper
{
    string ToInnovatorODataQuery(CwsProcessingContextBase processingContext);
}
