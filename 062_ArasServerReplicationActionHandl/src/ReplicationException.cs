using Aras.IOM;
using Aras.Server.Core;

namespace Aras.Server.Replication.ActionHandlers
{
  /// <summary>A replication step that failed; its message goes into the job or the SOAP fault.</summary>
  internal sealed class ReplicationException : InnovatorServerException
  {
    public const string FaultCodeValue = FaultCodes.Aras_GeneralServerFault;

    public ReplicationException(string message) : base(FaultCodeValue, message)
    {
    }

    /// <summary>The error an AML request answered with.</summary>
    public ReplicationException(Item error) : base(FaultCodeValue, error.getErrorString())
    {
    }
  }

  /// <summary>Runs the changes of finished jobs one at a time across the process.</summary>
  internal static class ReplicationSync
  {
    private static readonly object Lock = new();

    public static void Run(Action action)
    {
      lock (Lock)
      {
        action();
      }
    }
  }
}
