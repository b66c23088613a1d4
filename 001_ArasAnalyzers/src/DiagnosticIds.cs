namespace Aras.Analyzers
{
  /// <summary>
  /// Contains all of the DiagnosticIds recognized by this project
  /// </summary>
  public static class DiagnosticIds
  {
    /// <summary>
    /// The IA10xx range holds security rules and IA11xx holds design rules; the numbers are public,
    /// so changing them breaks existing suppressions.
    /// </summary>
    public const string EscapeUnsafeParametersInAmlQueriesAnalyzer = "IA1000";
    public const string EscapeUnsafeParametersInSqlQueriesAnalyzer = "IA1001";
    public const string DoNotUseSuperUserAsPrivilegeEscalation = "IA1002";
    public const string UseResultOfItemApplyMethodAnalyzer = "IA1100";
  }
}
