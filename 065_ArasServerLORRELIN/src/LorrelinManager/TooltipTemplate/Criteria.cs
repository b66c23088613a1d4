/*
 * Holds the parts of one tooltip criteria, with flags for whether it is an attribute and whether
 * it is unavailable.
 */
namespace Aras.Server.Lorrelin.LorrelinManager.TooltipTemplate;
internal class Criteria
{
    public string OriginalCriteria { get; set; }
    public string Subject { get; set; }
    public string Property { get; set; }
    public string XPath { get; set; }
    public RequiredItem RequiredItem { get; set; }
    public bool IsAttribute = false;
    public bool IsUnavailable = false;
}
