using Aras.Mediator;
using Aras.Server.Core;
using Microsoft.Extensions.Logging;

namespace Aras.Server.Replication.ActionHandlers;

/// <summary>
/// Handler for action <see cref="ChangeFileVersionOnLocated"/>.
/// </summary>
internal sealed class ChangeFileVersionOnLocatedHandler : IActionHandler<ChangeFileVersionOnLocated>
{
    private readonly ILogger<ChangeFileVersionOnLocatedHandler> _logger;
    private readonly IDatabase _database;

    /// <summary>
    /// Initializes a new instance of the <see cref="ChangeFileVersionOnLocatedHandler"/> class.
    /// </summary>
    /// <param name="database">Provides means to access Innovator database.</param>
    /// <param name="loggerFactory">The logger factory.</param>
    public ChangeFileVersionOnLocatedHandler(IDatabase database, ILoggerFactory loggerFactory)
    {
        _database = database;
        _logger = loggerFactory.CreateLogger<ChangeFileVersionOnLocatedHandler>();
    }

    // <inheritdoc>
    public void Invoke(ChangeFileVersionOnLocated action)
    {
        // Updates the FILE_VERSION column directly with SQL rather than through an item apply, so
        // no item-level events or permission checks on Located run for this change.
        string locatedId = action.Located.getID();
        _logger.LogInformation("Change 'file_version' on 'Located' with ID: {Id}", locatedId);

        var dbase = _database.InnDatabase;
        // Both values go in as typed parameters, so the Located ID and the version are never
        // spliced into the SQL text.
        string sql = " UPDATE " + dbase.GetTableName("Located")
            + " SET [FILE_VERSION] = @fv "
            + " WHERE [ID] = @id";
        var cpc = new InnovatorDBCommandParameterCollection
        {
            { "@fv", InnovatorDataType.Integer, action.NewFileVersion },
            { "@id", InnovatorDataType.Id, locatedId },
        };
        dbase.ExecuteSQL(sql, cpc);
    }
}
