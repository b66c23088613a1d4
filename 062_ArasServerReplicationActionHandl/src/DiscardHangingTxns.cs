/*
 * A parameterless action record that asks its handler to fail each Pending replication transaction
 * that has outlived its rule's wait time. It carries no data, and PrintMembers appends nothing and
 * returns false, so ToString always yields "DiscardHangingTxns { }".
 */
namespace Aras.Server.Replication.ActionHandlers;

using System.Text;
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;

internal sealed record DiscardHangingTxns : IAction
{
#region Public Constructors

    public DiscardHangingTxns()
    {
    }

#endregion

#region Private Constructors

    private DiscardHangingTxns(DiscardHangingTxns original) 
    {
    }
#endregion

#region Public Methods
    public override string ToString()
    {
        var builder = new StringBuilder();

        builder.Append("DiscardHangingTxns");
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
    private bool PrintMembers(StringBuilder builder)
    {
        
        return false;
    }
#endregion
}
