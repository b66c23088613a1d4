/*
 * Executes AML requests for callers such as the OData layer. GET requests become a
 * property-condition item query, all other methods go through the ApplyItem SOAP action, and
 * failures other than snapshot isolation problems come back as a SOAP fault document instead of an
 * exception.
 */
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.Exceptions.SnapshotExceptions;
using Aras.Server.OData;
using Microsoft.Extensions.Primitives;
using System;
using System.Xml;

namespace Aras.Server.Services;

internal class InnovatorRequestsExecutor : IInnovatorRequestsExecutor
{
    private readonly ISoapActionProcessor _soapActionsProcessor;
    private readonly IExceptionTransformService _exceptionTransformService;
    private readonly IGetItem _getItem;
    private readonly IInnovatorContext _innovatorContext;

    public InnovatorRequestsExecutor(
        ISoapActionProcessor soapActionsProcessor,
        IExceptionTransformService exceptionTransformService,
        IGetItem getItem,
        IInnovatorContext innovatorContext)
    {
        _soapActionsProcessor = soapActionsProcessor;
        _exceptionTransformService = exceptionTransformService;
        _getItem = getItem;
        _innovatorContext = innovatorContext;
    }

    public XmlDocument ApplyAML(XmlDocument amlDocument, HttpRequestMethod requestHttpMethod)
    {
        try
        {
            if (requestHttpMethod == HttpRequestMethod.Get)
            {
                return _getItem.GetItemWithPropertyConditions(amlDocument);
            }

            // The SOAPACTION header is overwritten before processing so code reading the request
            // sees ApplyItem, matching the action name passed in.
            _innovatorContext.Request.Headers["SOAPACTION"] = new StringValues("ApplyItem");
            return _soapActionsProcessor.ProcessSoapAction("ApplyItem", amlDocument);
        }
        catch (Exception ex) when (!ex.IsSnapshotIsolationLevelProblem())
        {
            return _exceptionTransformService.TransformExceptionToSoapFaultResponse(ex);
        }
    }

    public bool IsItemExists(string itemType, string id)
    {
        // Only the id column is requested, and a result carrying any SOAP fault counts as not
        // existing.
        var queryResult = _getItem.GetItemByCriteria(itemType, CriteriaType.Id, id, "id");
        return !Soap.HasAnyFault(queryResult);
    }
}
