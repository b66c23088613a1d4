/*
 * A parameterless action record that asks its handler to log every replication transaction in a
 * final state. It has no members, so its ToString always produces "LogCompletedTxns { }".
 */
namespace Aras.Server.Replication.ActionHandlers;

using System.Text;
using Aras.Mediator;

internal sealed record LogCompletedTxns : IAction
{
#region Public Constructors
    public LogCompletedTxns() 
    {
    }
#endregion

#region Private Constructors

    private LogCompletedTxns(LogCompletedTxns original) 
    {
    }
#endregion

#region Public Methods
    public override string ToString()
    {
        var builder = new StringBuilder();

        builder.Append("LogCompletedTxns");
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');

        return builder.ToString();
    }
#endregion

#region Private Methods
    /// <summary>
    /// Returns false, so ToString adds no separating space after the opening brace.
    /// </summary>
    private bool PrintMembers(StringBuilder builder)
    {
        return false;
    }
#endregion
}
