namespace Aras.Server.Core
{
    /// <summary>
    /// Checks SQL that a request hands in as text (a where attribute, the list of an "in"
    /// condition) and answers it escaped for use in a statement; it throws when the text is not
    /// allowed.
    /// </summary>
    public interface IWhereClauseValidator
    {
        string ValidateAndEscapeInCondition(string inCondition);

        string ValidateAndEscapeWhereClause(string whereClause);
    }
}
