namespace Aras.Server.Core.AccessControl.Mandatory
{
    /// <summary>
    /// One condition of a mandatory access control policy: its ids, name and the AML of its
    /// condition. Empty stands where a policy names no condition for a permission.
    /// </summary>
    internal sealed class MacCondition
    {
        public static MacCondition Empty { get; } = new MacCondition(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);

        public MacCondition(string id, string refId, string name, string description, string condition)
        {
            Id = id;
            RefId = refId;
            Name = name;
            Description = description;
            Condition = condition;
        }

        public string Id { get; }
        public string RefId { get; }
        public string Name { get; }
        public string Description { get; }
        public string Condition { get; }
    }
}
