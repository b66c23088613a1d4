/*
 * Links parent and child query items through reference id and condition.
 */
namespace Aras.QueryBuilder;

internal class JoinPredicate
{
    public string QueryReferenceRefId { get; set; }
    public QueryItem ParentQuery { get; set; }
    public QueryItem ChildQuery { get; set; }
    public Expression Condition { get; set; }
}
