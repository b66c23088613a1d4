/*
 * Base class for analyzers that inspect the SQL in an item's where attribute. Analyze builds a
 * WhereAttributeModel, then hands it to the subclass's AnalyzeWhereAttribute. The model is parsed
 * once per analysis context and stored in the context's PropertyBag, so later analyzers on the
 * same context reuse it. A missing or empty attribute, or one that fails to parse, means
 * AnalyzeWhereAttribute is not called. A parse failure is reported as "SqlSyntaxError" and caches
 * nothing, so each analyzer on that context parses again and reports it again.
 */
using System.Linq;
using System.Xml;

using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Aras.Server.ItemAnalysis.Analyzers
{
  internal abstract class SqlInWhereAttributeAnalyzer : IItemAnalyzer
  {
    private const string WhereAttributeName = "where";
    /// <summary>
    /// The key is the literal text "WhereAttributeModelKey". It is shared by every subclass, which
    /// is what lets them reuse one another's parsed model.
    /// </summary>
    private const string WhereAttributeModelKey = nameof(WhereAttributeModelKey);

    protected readonly WhereClauseParser Parser;

    protected SqlInWhereAttributeAnalyzer()
    {
      Parser = new WhereClauseParser();
    }

    public void Analyze(ItemAnalysisContext itemAnalysisContext)
    {
      var whereModel = CreateItemModelFromWhereAttribute(itemAnalysisContext);
      if (whereModel == null)
      {
        return;
      }

      AnalyzeWhereAttribute(whereModel, itemAnalysisContext);
    }

    private WhereAttributeModel CreateItemModelFromWhereAttribute(ItemAnalysisContext itemAnalysisContext)
    {
      return GetFromCache(itemAnalysisContext) ?? CreateFromItemWhereAttributeAndCache(itemAnalysisContext);
    }

    private static WhereAttributeModel GetFromCache(ItemAnalysisContext itemAnalysisContext)
    {
      return itemAnalysisContext.PropertyBag.GetAs<WhereAttributeModel>(WhereAttributeModelKey);
    }

    private WhereAttributeModel CreateFromItemWhereAttributeAndCache(ItemAnalysisContext itemAnalysisContext)
    {
      var whereAttribute = ExtractWhereAttributeFromItem(itemAnalysisContext.Model.Item);
      var whereAttributeValue = whereAttribute?.Value;
      // A missing attribute yields null here; both null and "" end the analysis with no violation.
      if (string.IsNullOrEmpty(whereAttributeValue))
      {
        return null;
      }

      var whereClause = Parser.ParseWhereClause(whereAttributeValue, out var parseErrors);
      // Any parse error reports the combined message at the attribute node and returns null
      // without caching.
      if (parseErrors.Any())
      {
        var violation = new Violation("SqlSyntaxError", WhereClauseParser.ComposeParseErrorMessage(parseErrors), new ViolationLocation(whereAttribute));
        itemAnalysisContext.ReportViolation(violation);
        return null;
      }

      // Only a successfully parsed model is stored, so a cache hit always holds a valid
      // WhereClause.
      var whereModel = new WhereAttributeModel(whereAttribute, whereClause);
      itemAnalysisContext.PropertyBag.Add(WhereAttributeModelKey, whereModel);
      return whereModel;
    }

    /// <summary>
    /// XmlElement.GetAttributeNode returns null when the item has no where attribute.
    /// </summary>
    private static XmlAttribute ExtractWhereAttributeFromItem(XmlElement item) =>
      item.GetAttributeNode(WhereAttributeName);

    protected abstract void AnalyzeWhereAttribute(WhereAttributeModel whereModel, ItemAnalysisContext itemAnalysisContext);
  }
}
