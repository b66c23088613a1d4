/*
 * Runs replication for one database and user on a fixed interval through the
 * CycleBackgroundService base. Each pass takes a pooled server connection and builds a
 * single-element AML argument from the batch, pending and vault timeout limits. It then calls the
 * ProcessReplicationQueue server action. The action's output document is wrapped in an IOM item;
 * an error result is logged and rethrown as InvalidOperationException out of DoCycleAsync.
 * ReplicationSettings and ReplicationCycle are the XML-serializable shape of the replication
 * config, with one ReplicationCycle per rnode element.
 */
using Aras.IOM;
using Aras.IOM.ServerExtensions;
using Aras.Server.Agent.Service.Extensions;
using Aras.Veracode;

using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

using System;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

namespace Aras.Server.Agent.Service
{
    #region ReplicationBackgroundService

    internal class ReplicationBackgroundService : CycleBackgroundService
    {
        private readonly ReplicationCycle _replicationCycle;
        private readonly IServerConnectionPool _connectionPool;
        private readonly string _logDb;
        private readonly string _logUser;

        public ReplicationBackgroundService(
            IHostApplicationLifetime applicationLifetime,
            ReplicationCycle replicationCycle,
            IServerConnectionPool connectionPool,
            ILoggerFactory loggerFactory)
            : base(
                applicationLifetime,
                loggerFactory.CreateLogger<ReplicationBackgroundService>(),
                TimeSpan.FromSeconds(replicationCycle.Interval),
                "ReplicationTask")
        {
            _connectionPool = connectionPool;
            _replicationCycle = replicationCycle;
            _logDb = VeracodeHelper.SanitizeString(_replicationCycle.DB);
            // Sanitized once here for logging; the raw values are still used to get the
            // connection.
            _logUser = VeracodeHelper.SanitizeString(_replicationCycle.User);
        }

        #region CycleBackgroundService Overrides

        internal override Task DoCycleAsync(CancellationToken cancellationToken)
        {
            // Throws before the pool is touched if a stop has already been requested.
            cancellationToken.ThrowIfCancellationRequested();
            Logger.ReplicationGetServerConnection(_logDb, _logUser);
            var connection = _connectionPool.GetServerConnection("Replication",_replicationCycle.DB, _replicationCycle.User);

            // Checked again after getting the connection, so a stop requested meanwhile skips the
            // server action.
            cancellationToken.ThrowIfCancellationRequested();

            // Invariant formatting keeps the numbers culture-independent. Example: with the
            // defaults this yields <Item max_batch='25' max_pending='50' vault_timeout='5000' />.
            var aml = FormattableString.Invariant($"<Item max_batch='{_replicationCycle.MaxBatch}' ") +
                FormattableString.Invariant($"max_pending='{_replicationCycle.MaxPending}' vault_timeout='{_replicationCycle.VaultTimeout}' />");
            
            StartReplication(connection, aml);

            return Task.CompletedTask;
        }

        private void StartReplication(IServerConnection connection, string aml)
        {
            // Both documents keep whitespace, so the argument text and any result content are not
            // reformatted.
            var xmlArgument = CreateXmlDocument();
            var xmlResult = CreateXmlDocument();

            xmlArgument.LoadXml(aml);
            // Gives the result document a root element before the action writes into it.
            xmlResult.LoadXml("<Empty />");
            
            Logger.StartReplicationTransaction(_logDb, _logUser, aml);
            // process replication job
            connection.CallAction("ProcessReplicationQueue", xmlArgument, xmlResult);
            var innovator = new Innovator(connection);
            var replicationJobResultItem = innovator.newItem();
            // Wrapping the result in an item lets the IOM error checks read it.
            replicationJobResultItem.dom = xmlResult;
            // An empty result counts as success; only a non-empty error item logs and throws.
            if (!replicationJobResultItem.isEmpty() && replicationJobResultItem.isError())
            {
                // The raw result XML is sanitized before logging; the thrown message carries only
                // the item's error string.
                Logger.ReplicationTransactionFailed(_logDb, _logUser, VeracodeHelper.SanitizeString(xmlResult.InnerXml));
                throw new InvalidOperationException(replicationJobResultItem.getErrorString());
            }
        }
        
        protected override void LogCycleStarted()
        {
            Logger.ReplicationCycleStarted(_logDb, _logUser);
        }

        protected override void LogCycleFinished()
        {
            Logger.ReplicationCycleFinished(_logDb, _logUser);
        }

        protected override void LogCycleStopped()
        {
            Logger.ReplicationCycleStopped(_logDb, _logUser);
        }

        protected override void LogCycleFailed(Exception ex)
        {
            Logger.ReplicationCycleFailed(_logDb, _logUser, ex);
        }

        #endregion

        private static XmlDocument CreateXmlDocument()
        {
            var instance = new XmlDocument
            {
                PreserveWhitespace = true
            };
            return instance;
        }
    }

    #endregion

    #region ReplicationSettings

    [System.Xml.Serialization.XmlRoot("replication")]
    public class ReplicationSettings
    {
        /// <summary>
        /// Each rnode child element becomes one ReplicationCycle; its attributes fill the
        /// properties below.
        /// </summary>
        [System.Xml.Serialization.XmlElement("rnode", typeof(ReplicationCycle))]
        public System.Collections.Generic.List<ReplicationCycle> ReplicationCycles { get; }
        
        public ReplicationSettings()
        {
            // Created here so deserialization can add to the get-only list, and a file with no
            // rnode elements yields zero cycles.
            ReplicationCycles = new System.Collections.Generic.List<ReplicationCycle>();
        }
    }

    public class ReplicationCycle
    {
        /// <summary>
        /// The name of database where replication should be executed
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("db")]
        public string DB { get; set; }

        /// <summary>
        /// The login name of a user to execute a replication
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("user")]
        public string User { get; set; } = "vadmin";

        /// <summary>
        /// Interval in seconds between replication cycles
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("interval")]
        public int Interval { get; set; } = 60;

        /// <summary>
        /// Sent to ProcessReplicationQueue as the max_batch attribute; 25 when the attribute is
        /// absent.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("max_batch")]
        public int MaxBatch { get; set; } = 25;

        [System.Xml.Serialization.XmlAttribute("max_pending")]
        public int MaxPending { get; set; } = 50;

        /// <summary>
        /// Passed through unchanged as the vault_timeout attribute; 5000 when absent.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("vault_timeout")]
        public int VaultTimeout { get; set; } = 5000;
    }
    #endregion
}
