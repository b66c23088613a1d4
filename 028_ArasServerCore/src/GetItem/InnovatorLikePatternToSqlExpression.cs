namespace Aras.Server.Core
{
    /// <summary>
    /// A LIKE pattern of a request as a SQL LIKE pattern literal for ESCAPE '\': '*' matches any
    /// characters, '%' too, while '_' and '\' stand for themselves. "a\b_c*" becomes N'a\\b\_c%'.
    /// </summary>
    internal sealed class InnovatorLikePatternToSqlExpression
    {
        private readonly string _innovatorLikePattern;

        public InnovatorLikePatternToSqlExpression(string innovatorLikePattern)
        {
            _innovatorLikePattern = innovatorLikePattern;
        }

        public string ToSqlPattern()
        {
            return _innovatorLikePattern.Replace(@"\", @"\\").Replace("*", "%").Replace("_", @"\_");
        }

        public string ToSql()
        {
            return "N'" + ToSqlPattern().Replace("'", "''") + "'";
        }
    }
}
