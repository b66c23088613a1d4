namespace Aras.Server.Core.AccessControl
{
  /// <summary>
  /// Contains context where searching of item types for secured functions should be made.
  /// </summary>
  internal sealed class FindItemTypeIdsForSecuredFunctionsContext
  {
    /// <summary>
    /// Represents entire schema.
    /// </summary>
    public static FindItemTypeIdsForSecuredFunctionsContext Empty { get; } = new FindItemTypeIdsForSecuredFunctionsContext();
  }
}
