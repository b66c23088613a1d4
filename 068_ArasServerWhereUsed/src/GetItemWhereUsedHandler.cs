/*
 * Answers a where-used request held in an XML document by writing into the output document the
 * places that reference the requested item. It checks that both documents are present, reads the
 * request Item element, resolves its item type through the item-type cache and takes its id. Items
 * of type File go through the FileWhereUsed actions, which return a relationship type name, an
 * affected type name and ids. Every other type goes through the CommonWhereUsed actions, which
 * return a WhereUsedItem. In both branches, a second action writes the result into OutDom after
 * the lookup has finished.
 */
using System;
using System.Xml;

using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.AccessControl.Mandatory;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.GetItem.QueryDataInfo;
using Aras.Server.WhereUsed.Abstractions.Internal;

using DataAccessDTO = Aras.Server.WhereUsed.Abstractions.Internal.Implementation.CommonWhereUsed.DataAccess.DTO;
using ImplementationAbstractions = Aras.Server.WhereUsed.Abstractions.Internal.Implementation;

namespace Aras.Server.WhereUsed
{
    internal sealed class GetItemWhereUsedHandler : IActionHandler<GetItemWhereUsed>
    {
        private readonly IActionProcessor _actionProcessor;
        private readonly ICacheItemType _cacheItemType;
        private readonly ICacheRelationshipType _cacheRelationshipType;
        private readonly ICacheXProperties _cacheXProperties;
        private readonly IDatabase _database;
        private readonly IErrorLookup _errorLookup;
        private readonly IGetItem _getItem;
        private readonly ILogonUserInfo _logonUserInfo;
        private readonly IPermissions _permissions;
        private readonly IEnvironmentAttributeModule _environmentAttributeModule;
        private readonly IQueryDataInfoFactory _queryDataInfoFactory;

        public GetItemWhereUsedHandler(
            IActionProcessor actionProcessor,
            ICacheItemType cacheItemType,
            ICacheRelationshipType cacheRelationshipType,
            ICacheXProperties cacheXProperties,
            IDatabase database,
            IErrorLookup errorLookup,
            IGetItem getItem,
            ILogonUserInfo logonUserInfo,
            IPermissions permissions,
            IEnvironmentAttributeModule environmentAttributeModule,
            IQueryDataInfoFactory queryDataInfoFactory)
        {
            _actionProcessor = actionProcessor;
            _cacheItemType = cacheItemType;
            _cacheRelationshipType = cacheRelationshipType;
            _cacheXProperties = cacheXProperties;
            _database = database;
            _errorLookup = errorLookup;
            _getItem = getItem;
            _permissions = permissions;
            _environmentAttributeModule = environmentAttributeModule;
            _queryDataInfoFactory = queryDataInfoFactory;
            _logonUserInfo = logonUserInfo;
        }

        public void Invoke(GetItemWhereUsed action)
        {
            // Both documents are checked before anything is parsed, so a missing output document
            // fails before the request is read or any lookup runs.
            if (action.InDom == null) throw new InvalidOperationException("'InDom' property is null.");
            if (action.OutDom == null) throw new InvalidOperationException("'OutDom' property is null.");
            XmlDocument inDom = action.InDom;
            XmlDocument outDom = action.OutDom;
            XmlElement requestItem = inDom.GetNotNullRequestItem(_errorLookup);
            string itemTypeName = _cacheItemType.GetItemType(requestItem).Name;
            string id = requestItem.GetNotEmptyId(_errorLookup);
            // The match is ordinal: only the exact type name 'File' takes the file branch. Any
            // other name, including another casing, uses the common path.
            if (string.Equals(itemTypeName, "File", StringComparison.Ordinal))
            {
                // The three-part result is deconstructed so each part can be passed unchanged to
                // the file writer action.
                var (relationshipTypeName, affectedItemTypeName, affectedItemIds) = _actionProcessor.Process(new ImplementationAbstractions.FileWhereUsed.GetWhereUsed(id));
                _actionProcessor.Process(new ImplementationAbstractions.FileWhereUsed.Helpers.WriteResultToResponse(outDom, relationshipTypeName, affectedItemTypeName, affectedItemIds));
            }
            else
            {
                // The type name resolved from the cache, not a raw attribute, is what the common
                // lookup receives together with the id.
                DataAccessDTO.WhereUsedItem whereUsed = _actionProcessor.Process(new ImplementationAbstractions.CommonWhereUsed.GetWhereUsed(itemTypeName, id));
                _actionProcessor.Process(new ImplementationAbstractions.CommonWhereUsed.Helpers.WriteResultToResponse(outDom, whereUsed));
            }
        }
    }
}
