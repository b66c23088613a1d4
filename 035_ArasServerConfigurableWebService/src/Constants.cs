/*
 * Holds the fixed strings the module shares: the default schema format version, schema action
 * names, OData query options and annotation names, HTTP header names, metric names, and vault
 * method and type names. Keeping them in one place means a renamed action or header changes
 * everywhere it is used.
 */
namespace Aras.Server.ConfigurableWebServices;

internal class Constants
{
    internal class Defaults
    {
        internal const string SchemaDefinitionFormatVersion = "1.0";
    }

    internal class SchemaDefinition
    {
        internal class Actions
        {
            /// <summary>
            /// Action names are lower-case, and ActionsList gathers the five of them in declaration
            /// order.
            /// </summary>
            internal const string Get = "get";
            internal const string GetList = "getlist";
            internal const string Add = "add";
            internal const string Edit = "edit";
            internal const string Delete = "delete";

            /// <summary>
            /// ActionsList is expression-bodied, so each read builds a new array, and a caller that
            /// changes it cannot affect other callers.
            /// </summary>
            internal static string[] ActionsList => [Get, GetList, Add, Edit, Delete];
        }
    }

    internal class ODataQueryOptions
    {
        internal const string Expand = "$expand";
        /// <summary>
        /// Both this and SingleEntityReferences hold "$ref". One is the query path segment, the
        /// other the context-URL fragment for a single reference.
        /// </summary>
        internal const string Reference = "$ref";
        internal const string Select = "$select";
        internal const string SkipToken = "$skiptoken";
    }

    internal class OdataMetadata
    {
        internal const string AssociationLink = "@odata.associationLink";
        internal const string Context = "@odata.context";
        internal const string EditLink = "@odata.editLink";
        internal const string Id = "@odata.id";
        internal const string NavigationLink = "@odata.navigationLink";
        internal const string NextLink = "@odata.nextLink";
        internal const string Type = "@odata.type";
        internal const string SingleEntityReferences = "$ref";
        internal const string CollectionOfEntityReferences = "Collection($ref)";
        /// <summary>
        /// Fragment appended to a context URL when the response is a single entity rather than a
        /// collection, as in the OData context-URL rules.
        /// </summary>
        internal const string ContextUriFragmentItemSelector = "/$entity";
    }

    internal class Headers
    {
        internal const string Location = "Location";
        /// <summary>
        /// HTTP header names are compared case-insensitively, so this matches "OData-EntityId" sent
        /// by clients.
        /// </summary>
        internal const string OdataEntityId = "Odata-EntityId";
        internal const string TransactionId = "TransactionId";
        internal const string VaultId = "VaultId";
        internal const string ContentType = "Content-Type";
        internal const string ODataVersion = "OData-Version";
    }

    internal class MetricNames
    {
        /// <summary>
        /// Histogram names for the duration of a single request and of a whole batch.
        /// </summary>
        internal const string RequestDurationHistogramMetric = "aras.cws.request.duration";
        internal const string BatchRequestDurationHistogramMetric = "aras.cws.batch_request.duration";
    }

    internal static class VaultOperations
    {
        /// <summary>
        /// Server method names for the vault transaction steps: begin, commit and rollback.
        /// </summary>
        internal const string CommitTransactionMethodName = "VaultCommitTransaction";
        internal const string BeginTransactionMethodName = "VaultBeginTransaction";
        internal const string RollbackTransactionMethodName = "VaultRollbackTransaction";
        internal const string CommitTransactionFileType = "File";
        internal const string TransactionInfoType = "TransactionInfo";
    }
}
