/*
 * Pairs a where attribute's XML node, used as the violation location, with the WhereClause parsed
 * from its value.
 */
using System.Xml;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Aras.Server.ItemAnalysis.Analyzers
{
  internal class WhereAttributeModel
  {
    public XmlNode Node { get; }

    public WhereClause WhereClause { get; }

    public WhereAttributeModel(XmlNode node, WhereClause whereClause)
    {
      Node = node;
      WhereClause = whereClause;
    }
  }
}
