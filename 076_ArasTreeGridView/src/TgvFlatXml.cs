/*
 * Extends FlatXml so that tree grid view queries go through a TgvFlatXmlHelper. Before each query
 * and join query the helper is consulted. A join query it turns down returns an empty JoinInfo,
 * and one it accepts runs with the condition the helper returns. Flushed items pass to the helper
 * after the base flush, and the helper builds the RootTreeRow that callers read.
 */
using Aras.Server.DirectedGraph;
using Aras.QueryBuilder;
using Aras.QueryBuilder.Formatters;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Aras.TreeGridView.Model;

#nullable enable

namespace Aras.TreeGridView
{
  internal class TgvFlatXml : FlatXml
  {
    #region Fields
    private readonly TgvFlatXmlHelper _tgvFlatXmlHelper;
    #endregion Fields

    #region Constructors
    internal TgvFlatXml(IGraph<int, FlatXmlItem, FlatXmlEdge> graph, IFlatXmlIdCreator idCreator, IGetItem getItem, TgvFlatXmlHelper tgvFlatXmlHelper)
      : base(CreateResultElement(), graph, idCreator, getItem)
    {
      _tgvFlatXmlHelper = tgvFlatXmlHelper;
    }
    #endregion Constructors

    #region Properties
    /// <summary>
    /// The root row is read from the helper, so it reflects whatever the helper has built from the
    /// flushed items.
    /// </summary>
    internal TreeRow RootTreeRow => _tgvFlatXmlHelper.RootTreeRow;
    #endregion Properties

    #region Methods
    internal override IEnumerable<QueryResultItem> Execute(QueryItem queryItem, Expression? condition, GetItemFetchConfiguration fetchConfiguration, QueryItem originalQueryItem, ExecutionPathVariable executionPath, List<QueryItemProperty>? keyProperties, bool isRoot, IEnumerable<string> childIds)
    {
      if (executionPath == null)
      {
        throw new ArgumentNullException("executionPath");
      }

      if (fetchConfiguration == null)
      {
        throw new ArgumentNullException("fetchConfiguration");
      }

      // The helper is told about each query before the base runs it, with the same execution path
      // and fetch configuration.
      _tgvFlatXmlHelper.NeedExecuteQuery(executionPath, queryItem, fetchConfiguration);
      
      return base.Execute(queryItem, condition, fetchConfiguration, originalQueryItem, executionPath, keyProperties, isRoot, childIds);
    }

    internal override JoinInfo ExecuteJoinQuery(VariableStorage variableStorage, QueryItem queryItem, Expression? condition, GetItemFetchConfiguration fetchConfiguration, Expression? externalRestriction)
    {
      // A false result skips the join query entirely. Otherwise the base runs with the helper's
      // newCondition instead of the original condition.
      if (!_tgvFlatXmlHelper.NeedExecuteJoinQuery(variableStorage, queryItem, fetchConfiguration, condition, out Expression? newCondition))
      {
        return new JoinInfo();
      }

      return base.ExecuteJoinQuery(variableStorage, queryItem, newCondition, fetchConfiguration, externalRestriction);
    }

    internal override void FlushChildsOf(ICollection<QueryResultItem> nonRootItemWithChilds)
    {
      if (nonRootItemWithChilds == null)
      {
        throw new ArgumentNullException("nonRootItemWithChilds");
      }

      // The base flush runs first, and then the helper receives the same items.
      base.FlushChildsOf(nonRootItemWithChilds);
      _tgvFlatXmlHelper.FlushChildsOf(nonRootItemWithChilds);
    }

    internal override void FlushRoot(QueryResultItem rootItemWithoutChilds)
    {
      base.FlushRoot(rootItemWithoutChilds);
      _tgvFlatXmlHelper.FlushRoot(rootItemWithoutChilds);
    }

    /// <summary>
    /// Only the helper completes the flush, and base.CompleteFlush is not called.
    /// </summary>
    internal override void CompleteFlush()
    {
      _tgvFlatXmlHelper.CompleteFlush();
    }

    /// <summary>
    /// The item container is returned unchanged, with no import into another XML element.
    /// </summary>
    protected override XmlElement ImportItemIntoResultXml(XmlElement itemContainer)
    {
      return itemContainer;
    }
    #endregion Methods
  }
}
