/*
 * Handles one OData HTTP request. It parses the query string, builds per-request Innovator
 * metadata over the item type, property and relationship caches, wraps the request details in
 * ODataRules and hands everything to ODataRequestController, which uses the requests executor to
 * run AML. Any failure other than a snapshot isolation problem is converted to a user-facing
 * exception and rendered as an OData error response instead of propagating.
 */
using System;
using System.Collections.Specialized;
using Aras.Server.Core;
using Aras.IOM;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.Exceptions.SnapshotExceptions;
using Aras.Server.OData;
using Microsoft.AspNetCore.WebUtilities;
using Aras.Server.Utils;
using Microsoft.Extensions.Logging;

namespace Aras.Server.Services;

internal class ODataService : IODataService
{
    private readonly IInnovatorRequestsExecutor _innovatorRequestsExecutor;
    private readonly ICacheItemType _cacheItemType;
    private readonly ICacheProperties _cacheProperties;
    private readonly ICacheRelationshipType _cacheRelationshipType;
    private readonly IXProperties _xProperties;
    private readonly IServerConnection _serverConnection;
    private readonly IGuidModule _guidModule;
    private readonly IExceptionTransformService _exceptionTransformService;
    private readonly ILogger<ODataService> _logger;

    public ODataService(IInnovatorRequestsExecutor innovatorRequestsExecutor,
        ICacheItemType cacheItemType,
        ICacheProperties cacheProperties,
        ICacheRelationshipType cacheRelationshipType,
        IXProperties xProperties,
        IServerConnection serverConnection,
        IGuidModule guidModule,
        IExceptionTransformService exceptionTransformService,
        ILogger<ODataService> logger)
    {
        _innovatorRequestsExecutor = innovatorRequestsExecutor;
        _cacheItemType = cacheItemType;
        _cacheProperties = cacheProperties;
        _cacheRelationshipType = cacheRelationshipType;
        _xProperties = xProperties;
        _serverConnection = serverConnection;
        _guidModule = guidModule;
        _exceptionTransformService = exceptionTransformService;
        _logger = logger;
    }

    public IODataResponse ProcessODataRequest(string requestBody, Uri requestUri, string requestMethod,
        NameValueCollection headers, string serviceRoot)
    {
        try
        {
            // QueryHelpers.ParseQuery accepts the query with or without its leading question mark
            // and decodes both keys and values.
            var queryString = QueryHelpers.ParseQuery(requestUri.Query);
            var parsedQueryString = queryString.ToNameValueCollection(";");
            // Metadata is rebuilt on every call from the shared caches, and the same instance
            // feeds both the rules and the controller.
            var metadata = new ODataInnovatorMetadata(
                _cacheItemType,
                _cacheProperties,
                _cacheRelationshipType,
                _xProperties);
            
            // serviceRoot must parse as an absolute URI; otherwise the Uri constructor throws and
            // the request ends in the error response below.
            var rulesService = new ODataRules(requestUri, new Uri(serviceRoot), requestMethod, headers, parsedQueryString, metadata);

            return ODataRequestController.ProcessODataRequest(requestBody, metadata, rulesService, _serverConnection, 
                _innovatorRequestsExecutor, _guidModule, _logger);
        }
        catch (Exception ex) when (!ex.IsSnapshotIsolationLevelProblem())
        {
            // Snapshot isolation problems skip this handler and reach the caller; all other
            // exceptions are transformed before the controller formats them.
            ex = _exceptionTransformService.TransformToResponseExceptionForUser(ex);
            return ODataRequestController.ProcessException(ex, _logger);
        }
    }
}
