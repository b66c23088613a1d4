/*
 * Fills the cells of tree rows by running a builder method for each column of the view definition.
 * ProcessTreeRow picks each column's builder method id, gets a BuilderMethodController for it and
 * stores one result per column in the row's Cells. Controllers are cached by method id, and
 * finished rows are cached by their context items. A later row with an equal set of context items
 * takes the earlier row's Cells, and no builder method runs for it. Both caches live as long as
 * the formatter instance.
 */
#region Using

using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.MethodInvocation.Compilers;
using Aras.TreeGridView.Model;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

#nullable enable

#endregion

namespace Aras.TreeGridView
{
  class QueryDefinitionResultFormatter
  {
    #region Fields
    private readonly Innovator _innovator;
    private readonly IErrorLookup _errorLookup;
    private readonly IContextState _contextState;
    private readonly IServerMethodTypeCompiler _methodTypeCompiler;
    private readonly TreeGridViewDefinition _viewDefinition;
    /// <summary>
    /// One controller per builder method id, created on first use by GetBuilderMethodController and
    /// reused for every later row and column.
    /// </summary>
    private readonly Dictionary<string, BuilderMethodController> _builderMethodControllerByMethodId;
    /// <summary>
    /// Rows already processed, keyed by their context items. ProcessTreeRow uses it to skip the
    /// builder methods for repeated contexts.
    /// </summary>
    private readonly Dictionary<QueryDefinitionResultContextItems, TreeRow> _treeRowByContextItems;
    #endregion Fields

    #region Constructors
    internal QueryDefinitionResultFormatter(
      TreeGridViewDefinition viewDefinition,
      Innovator innovator,
      IErrorLookup errorLookup,
      IContextState contextState,
      IServerMethodTypeCompiler methodTypeCompiler)
    {
      _viewDefinition = viewDefinition;
      _innovator = innovator;
      _errorLookup = errorLookup;
      _contextState = contextState;
      _methodTypeCompiler = methodTypeCompiler;

      _builderMethodControllerByMethodId = new Dictionary<string, BuilderMethodController>();
      _treeRowByContextItems = new Dictionary<QueryDefinitionResultContextItems, TreeRow>();
    }
    #endregion Constructors

    #region Methods
    internal void ProcessTreeRow(TreeRow currentRow)
    {
      IReadOnlyCollection<TreeRowItem> currentContextItems = currentRow.ContextItems;

      QueryDefinitionResultContextItems queryDefinitionResultContextItems = new QueryDefinitionResultContextItems(currentContextItems);
      // A hit means an earlier row had context items that give an equal key, so its cells are
      // reused as they are.
      if (_treeRowByContextItems.TryGetValue(queryDefinitionResultContextItems, out TreeRow? similarTreeRow))
      {
        currentRow.Cells = similarTreeRow.Cells;
        return;
      }

      foreach (ColumnDefinition columnDefinition in _viewDefinition.ColumnDefinitions)
      {
        // A column may have a mapping per row definition. Only the first mapping whose
        // TreeRowRefId matches this row's definition RefId is used.
        ColumnMapping? columnMapping = columnDefinition.ColumnMappings.FirstOrDefault(mapping => mapping.TreeRowRefId == currentRow.RowDefinition.RefId);
        // The mapping's builder method wins over the column's own, and the column's method is used
        // only when there is no mapping or it gives null. For example, a mapping with "M2" on a
        // column with "M1" gives "M2".
        string? builderMethodId = columnMapping?.BuilderMethod ?? columnDefinition.BuilderMethod;
        // An empty id from the mapping is not replaced by the column's method, because ?? only
        // skips null. So an empty id here stops the whole row with the localized error.
        if (string.IsNullOrEmpty(builderMethodId))
        {
          throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "{0} {1}",
            _errorLookup.Lookup("rb_TGVError"), _errorLookup.Lookup("rb_MissingBuilderMethod")));
        }

        BuilderMethodController builderMethodController = GetBuilderMethodController(builderMethodId);
        BuilderMethodArguments builderMethodArgs = new BuilderMethodArguments(currentContextItems)
        {
          ColumnDefinition = columnDefinition,
          ColumnMapping = columnMapping,
          ViewDefinition = _viewDefinition,
          Innovator = _innovator,
          RequestState = _contextState
      };

        BuilderMethodResult builderMethodResult = builderMethodController.Execute(builderMethodArgs);
        // One cell per column definition. The row's Cells must not already hold this column.
        currentRow.Cells.Add(columnDefinition, builderMethodResult);

      }

      // The row is cached only after every column succeeded. A row whose builder method threw is
      // never cached.
      _treeRowByContextItems.Add(queryDefinitionResultContextItems, currentRow);
    }

    /// <summary>
    /// The first call for an id constructs the controller with the innovator and method type
    /// compiler. Later calls return the same instance.
    /// </summary>
    private BuilderMethodController GetBuilderMethodController(string builderMethodId)
    {
      if (_builderMethodControllerByMethodId.TryGetValue(builderMethodId, out BuilderMethodController builderMethodController))
      {
        return builderMethodController;
      }

      builderMethodController = new BuilderMethodController(builderMethodId, _innovator, _methodTypeCompiler);
      _builderMethodControllerByMethodId.Add(builderMethodId, builderMethodController);
      return builderMethodController;
    }
    #endregion Methods
  }
}
