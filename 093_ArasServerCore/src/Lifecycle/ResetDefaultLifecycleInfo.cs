namespace Aras.Server.Core
{
    /// <summary>
    /// The lifecycle and state one item leaves and the ones it is reset to.
    /// </summary>
    public class ResetDefaultLifecycleInfo
    {
        public enum LifecycleResetType
        {
            Default,
            ToStartStateOfCurrentMap,
            HasNoActiveRelatedItem,
        }

        public string OldLifecycleId { get; set; }

        public string OldLifecycleStateId { get; set; }

        public string NewLifecycleId { get; set; }

        public string NewLifecycleStateId { get; set; }
    }
}
