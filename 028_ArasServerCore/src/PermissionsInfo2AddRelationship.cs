namespace Aras.Server.Core
{
    /// <summary>
    /// The source item of a relationship being added: adding a relationship that takes its access
    /// from its source is checked as an update of that source.
    /// </summary>
    public class PermissionsInfo2AddRelationship
    {
        public string SourceId { get; set; }

        public string SourceTypeId { get; set; }
    }
}
