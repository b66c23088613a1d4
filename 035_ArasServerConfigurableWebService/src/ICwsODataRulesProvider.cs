/*
 * Declares how a request's OData rules are derived from its processing context and the query
 * produced by ICwsQueryMapper.
 */
using System;
using System.Web;
using Microsoft.AspNetCore.OData.Extensions;
using Microsoft.AspNetCore.WebUtilities;
using Aras.Server.OData;
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;
using Aras.Server.ConfigurableWebServices.Utils;

namespace Aras.Server.ConfigurableWebServices;

internal interface ICwsODataRulesProvider
{
    IODataRules GetODataRules(CwsProcessingContext processingContext, string innovatorOdataQuery);
}
