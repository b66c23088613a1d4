namespace Aras.Server.Jobs
{
    /// <summary> System user identifiers. </summary>
    internal static class SystemIdentities
    {
        /// <summary> JobManager user identifier. </summary>
        public static string JobManager => "8EB1099425594CA387CC7A5C31BD9E2F";
    }
}
