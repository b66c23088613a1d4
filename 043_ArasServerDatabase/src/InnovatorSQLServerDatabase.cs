/*
 * Opens SQL Server connections for one requested application intent. The constructor rewrites the
 * configured connection string once, so every later CreateConnection reuses that result.
 * ConfigureParameter adds the SQL Server details that table-valued parameters need, which the
 * generic base cannot express.
 */
using System.Data.Common;
using Aras.Server.Core;
using Aras.Server.Core.ConfigSections;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;

namespace Aras.Server.Database
{
    /// <summary>
    /// A connection to SQL Server built from the database's configured connection string, with
    /// the application intent the request asked for; None keeps the configured intent.
    /// </summary>
    internal sealed class InnovatorSQLServerDatabase : InnovatorDatabase
    {
        private readonly string _connectionString;
        private readonly ILogger _logger;

        public InnovatorSQLServerDatabase(DbConnectionConfig config, Aras.Server.Core.ApplicationIntent applicationIntent, ILogger logger)
            : base(applicationIntent)
        {
            var builder = new SqlConnectionStringBuilder(config.ConnectionString);
            // Only ReadOnly and ReadWrite override the setting; any other intent leaves whatever
            // ApplicationIntent the configured string already had.
            if (applicationIntent == Aras.Server.Core.ApplicationIntent.ReadOnly)
                builder.ApplicationIntent = Microsoft.Data.SqlClient.ApplicationIntent.ReadOnly;
            else if (applicationIntent == Aras.Server.Core.ApplicationIntent.ReadWrite)
                builder.ApplicationIntent = Microsoft.Data.SqlClient.ApplicationIntent.ReadWrite;
            _connectionString = builder.ConnectionString;
            _logger = logger;
        }

        protected override DbConnection CreateConnection()
        {
            // Parsing the stored string again means only the data source is logged, not the rest
            // of the connection string.
            _logger.LogTrace("Connecting to {DataSource}", new SqlConnectionStringBuilder(_connectionString).DataSource);
            return new SqlConnection(_connectionString);
        }

        /// <summary>A table-valued parameter names its user-defined table type.</summary>
        protected override void ConfigureParameter(DbParameter dbParameter, InnovatorDBCommandParameter parameter)
        {
            // Every other parameter, and any provider parameter that is not a SqlParameter, is
            // left as the base configured it.
            if (parameter.DataType == InnovatorDataType.Structured && dbParameter is SqlParameter sqlParameter)
            {
                sqlParameter.SqlDbType = System.Data.SqlDbType.Structured;
                // SQL Server requires the user-defined table type's name for a Structured
                // parameter; without it the command fails.
                sqlParameter.TypeName = parameter.TypeName;
            }
        }
    }
}
