/*
 * Resolves a method name of the form "Namespace.Class,Assembly" to the Type that implements it. A
 * static dictionary, built once per process and only read afterwards, maps the listed names to
 * types compiled into this server. Names not in the dictionary fall back to Type.GetType.
 */
using System;
using System.Collections.Generic;
using Aras.Server.Conversion.Activities;
using Aras.Server.Core;
using Aras.Server.MassPromote;
using Aras.Server.DataSynchronizationServices;
using Aras.Server.Vault;
using Aras.Server.Core.EnterpriseSearch;
using Aras.Server.LORRELIN;
using Aras.Server.Client;

namespace Aras.Server.InternalMethods
{
    class InternalMethodMap : IInternalMethodMap
    {
        /// <summary>
        /// Keys are matched with the default case-sensitive comparer, so spacing and letter case
        /// must match exactly. The key text does not decide where the type is loaded from; the
        /// mapped type does. For example, CreateConversionTask is listed under both the
        /// Aras.Server.Core and Aras.Server.Conversion assembly names, and both entries resolve to
        /// CreateConversionTaskMethod.
        /// </summary>
        private static readonly Dictionary<string, Type> MethodMap = new Dictionary<string, Type> {
            {"Aras.Server.Core.GetAvailableStates,Aras.Server.Core", typeof(GetAvailableStates) },
            {"Aras.Server.Core.AddHistoryNotificationTask,Aras.Server.Core", typeof(AddHistoryNotificationTask) },
            {"Aras.Server.Core.CreateConversionTask,Aras.Server.Core", typeof(CreateConversionTaskMethod) },
            {"Aras.Server.Core.CreateConversionTask,Aras.Server.Conversion", typeof(CreateConversionTaskMethod) },
            {"Aras.Server.Core.FileRepresentationTypeCharacteristicOnBeforeDelete,Aras.Server.Core", typeof(FileRepresentationTypeCharacteristicOnBeforeDelete) },
            {"Aras.Server.Core.FileRepresentationTypeCharacteristicOnAfterAdd,Aras.Server.Core", typeof(FileRepresentationTypeCharacteristicOnAfterAdd) },
            {"Aras.Server.Core.FileRepresentationTypeCharacteristicOnBeforeUpdate,Aras.Server.Core", typeof(FileRepresentationTypeCharacteristicOnBeforeUpdate) },
            {"Aras.Server.Core.FileRepresentationOnAdd,Aras.Server.Core", typeof(FileRepresentationOnAdd) },
            {"Aras.Server.Core.FileRepresentationOnBeforeAdd,Aras.Server.Core", typeof(FileRepresentationOnBeforeAdd) },
            {"Aras.Server.Core.DssSyncAdd,Aras.Server.Core", typeof(DssSyncAdd) },
            {"Aras.Server.Core.DssSyncUpdate,Aras.Server.Core", typeof(DssSyncUpdate) },
            {"Aras.Server.Core.DssSyncPurge,Aras.Server.Core", typeof(DssSyncPurge) },
            {"Aras.Server.Core.GetArasMainWindowInfo,Aras.Server.Core", typeof(GetArasMainWindowInfo) },
            {"Aras.Server.Core.EnterpriseSearch.EnterpriseSearchAfterDelete,Aras.Server.Core", typeof(EnterpriseSearchAfterDelete) },
            {"Aras.Server.Core.EnterpriseSearch.EnterpriseSearchBeforeDelete,Aras.Server.Core", typeof(EnterpriseSearchBeforeDelete) },
            {"Aras.Server.Core.EnterpriseSearch.EnterpriseSearchClearCacheHandler,Aras.Server.Core", typeof(EnterpriseSearchClearCacheHandler) },
            {"Aras.Server.Core.EnterpriseSearch.EnterpriseSearchConfigurationHandler,Aras.Server.Core", typeof(EnterpriseSearchConfigurationHandler) },
            {"Aras.Server.Core.EnterpriseSearch.EnterpriseSearchFetchItemsToIndex,Aras.Server.Core", typeof(EnterpriseSearchFetchItemsToIndex) },
            {"Aras.Server.Core.EnterpriseSearch.EnterpriseSearchGetIndexedsHandler,Aras.Server.Core", typeof(EnterpriseSearchGetIndexedsHandler) },
            {"Aras.Server.Core.EnterpriseSearch.EnterpriseSearchGetLinkedHandler,Aras.Server.Core", typeof(EnterpriseSearchGetLinkedHandler) },
            {"Aras.Server.Core.EnterpriseSearch.EnterpriseSearchGetRootsHandler,Aras.Server.Core", typeof(EnterpriseSearchGetRootsHandler) },
            {"Aras.Server.Core.EnterpriseSearch.EnterpriseSearchSetIndexedHandler,Aras.Server.Core", typeof(EnterpriseSearchSetIndexedHandler) },
            {"Aras.Server.Core.EnterpriseSearch.EnterpriseSearchSynchronizeUserMappingHandler,Aras.Server.Core", typeof(EnterpriseSearchSynchronizeUserMappingHandler) },
            {"Aras.Server.Core.EnterpriseSearch.EnterpriseSearchGetUserCountFromInternalCache,Aras.Server.Core", typeof(EnterpriseSearchGetUserCountFromInternalCache) },
            {"Aras.Server.Core.EnterpriseSearch.EnterpriseSearchGetTotalCountToIndexHandler,Aras.Server.Core", typeof(EnterpriseSearchGetTotalCountToIndexHandler) },
            {"Aras.Server.Core.EnterpriseSearch.EnterpriseSearchVersionIndexed,Aras.Server.Core", typeof(EnterpriseSearchVersionIndexed) }
        };

        /// <summary>
        /// Example: "Aras.Server.Core.DssSyncAdd,Aras.Server.Core" hits the map and returns
        /// typeof(DssSyncAdd) without reflection. An unlisted "My.Ns.Foo,MyAssembly" goes to
        /// Type.GetType, which returns null when the type or assembly cannot be found, so callers
        /// must handle null. A null name makes TryGetValue throw ArgumentNullException.
        /// </summary>
        public Type GetMethodType(string name) =>
            MethodMap.TryGetValue(name, out var type) ? type : Type.GetType(name); //search in assembly in case class name with full namespace and assembly name was passed
    }
}
