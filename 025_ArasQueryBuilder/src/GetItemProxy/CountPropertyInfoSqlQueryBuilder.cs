/*
 * Turns a count aggregate criterion into SQL. When the count is compared with the literal "0"
 * through eq, ne or gt, it replaces the COUNT(*) subquery with an EXISTS or NOT EXISTS test.
 * FormSqlClause decides the form and stores it in _existsOptimizationKind. GetSignByCondition and
 * GetSqlTemplate then read that choice, and BuildPropertyReference records "no optimization" when
 * nothing has been decided yet. For counts over morphs of the listed expression poly types,
 * CreateGetItem first runs a parent-keys query and hands the distinct parent ids to
 * GetItemCountProperty.
 */
using System;
using System.Linq;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.QueryBuilder.GetItemProxy
{
	internal class CountPropertyInfoSqlQueryBuilder : AggregatePropertyInfoSqlQueryBuilder<CountProperty>
	{
		//It's a tuple due to meanings convenience - true - EXISTS, false - NOT EXISTS
		private Tuple<bool?> _existsOptimizationKind;

		internal CountPropertyInfoSqlQueryBuilder(CountProperty countProperty) : base(countProperty)
		{
		}

		protected override string BuildPropertyReference(
			IInnovatorDatabase innovatorDatabase,
			string tableName,
			string condition,
			string langCode,
			IQueryDataInfo queryDataInfo,
			bool ignorePermissions)
		{
			// Sets the default only when FormSqlClause has not decided already, so an earlier
			// EXISTS choice is kept.
			_existsOptimizationKind ??= new Tuple<bool?>(null);

			return base.BuildPropertyReference(
				innovatorDatabase,
				tableName,
				condition,
				langCode,
				queryDataInfo,
				ignorePermissions);
		}

		protected override string GetSignByCondition(string condition)
		{
			// EXISTS and NOT EXISTS are already boolean, so no comparison sign follows them.
			if (_existsOptimizationKind.Item1 != null)
			{
				return string.Empty;
			}

			return base.GetSignByCondition(condition);
		}

		protected internal override string FormSqlClause(
			IInnovatorDatabase innovatorDatabase,
			string tableName,
			string condition,
			string langCode,
			InnovatorDBCommandParameterCollection dbCmdParams,
			string sqlClause,
			string dbCmdParamName)
		{
			if (dbCmdParams == null || dbCmdParamName == null || condition == null)
			{
				throw new InvalidOperationException();
			}
			// The decision is made once per instance, so a second call, or a call after
			// BuildPropertyReference has set the default, throws.
			if(_existsOptimizationKind != null)
			{
				throw new InvalidOperationException("Unexpected state of the instance");
			}

			bool? existsOptimizationKind = null;
			// The parameter value is cast to string, and only an exact "0" can be rewritten. For
			// example, count gt 0 becomes EXISTS and count eq 0 becomes NOT EXISTS, while count lt
			// 0 or eq 5 keeps COUNT(*).
			if ((string)dbCmdParams[dbCmdParamName].Value == "0")
			{
				var isInverseOperation = string.Equals(condition, "ne", StringComparison.OrdinalIgnoreCase) || string.Equals(condition, "gt", StringComparison.OrdinalIgnoreCase);
				var isStraightOperation = string.Equals(condition, "eq", StringComparison.OrdinalIgnoreCase);

				if (isInverseOperation && isStraightOperation)
				{
					//Anyway, it's no hurt to throw an exception
					throw new InvalidOperationException("Logical mistake in the code above");
				}
				// ne 0 and gt 0 both mean at least one row, so true selects EXISTS and eq 0 gives
				// false, selecting NOT EXISTS.
				if (isInverseOperation || isStraightOperation)
				{
					//if condition is greater than - smth., that we can't use EXISTS in this case
					existsOptimizationKind = isInverseOperation;
				}
			}

			_existsOptimizationKind = new Tuple<bool?>(existsOptimizationKind);

			if (_existsOptimizationKind.Item1 != null)
			{
				// The base receives an empty parameter name instead of the one holding "0",
				// matching the empty sign.
				dbCmdParamName = string.Empty;
			}

			return base.FormSqlClause(innovatorDatabase, tableName, condition, langCode, dbCmdParams, sqlClause, dbCmdParamName);
		}

		protected override GetItemAggregateProperty CreateGetItem(
			GetItemInternal getItemInternal,
			CacheProperties cacheProperties)
		{
			var query = AggregatePropertySqlHelper.GetQueryReference(_aggregateProperty.Property.QueryItemProperty, _aggregateProperty.TargetQueryItemRefIdPath).ChildQueryItem;

			// Null unless the target item type is a morph of one of the expression poly types.
			var parentIds = GetParentIdsForExpressionQueryItemHack(query);

			return new GetItemCountProperty(
				_aggregateProperty.Innovator,
				getItemInternal,
				cacheProperties,
				_aggregateProperty.ServerCoreObjects,
				_aggregateProperty.VariableStorage,
				parentIds,
				_aggregateProperty.Variables,
				_aggregateProperty.LoggerFactory);
		}

		protected override AggregatePropertySqlTemplate GetSqlTemplate()
		{
			var sqlTemplate = "(\r\n" +
			                  "\t\t\t\t\tSELECT COUNT(*) \r\n" +
			                  "\t\t\t\t\tFROM {0}\r\n" +
			                  "\t\t\t\t\tWHERE {1}\r\n" +
			                  "\t\t\t\t)";
			// Both forms keep {0} for the table and {1} for the where condition.
			if (_existsOptimizationKind.Item1 != null)
			{
				sqlTemplate = (_existsOptimizationKind.Item1.Value ? "EXISTS" : "NOT EXISTS") +
				                  "(\r\n" +
				                  "\t\t\t\t\tSELECT 1\r\n" +
				                  "\t\t\t\t\tFROM {0}\r\n" +
				                  "\t\t\t\t\tWHERE {1}\r\n" +
				                  "\t\t\t\t)";
			}

			return new AggregatePropertySqlTemplate(sqlTemplate, true);
		}

		private System.Collections.Generic.IEnumerable<string> GetParentIdsForExpressionQueryItemHack(QueryItem expressionQueryItemCandidate)
		{
			//This is only one type of the relationship, such kind of relationship does not mean the order anymore.
			var polyItemTypeNames = new System.Collections.Generic.List<string>
			{
				"effs_expression",
				"vm_Expression"
			};

			// Returns null rather than an empty set, so the count gets no parent-id restriction.
			if (!IsPolySource(expressionQueryItemCandidate, polyItemTypeNames))
			{
				return null;
			}

			//This is an expression, so it is expectable that its related to some parents
			var parentKeysProvider = _aggregateProperty.VariableStorage.GetVariable<ParentKeysProvider>("ParentKeysProvider");
			if(parentKeysProvider == null)
			{
				throw new InvalidOperationException("Unexpected call of special logic.");
			}
			
			//We have to put the result in another variable storage because of the query result restrictions
			var externalVariableStorage = new VariableStorage();
			var resultDoc = _aggregateProperty.Innovator.newXMLDocument();
			resultDoc.LoadXml("<Result/>");

			//This formatter returns only parent ids
			var formatter = CreateQueryDefinitionResultFormatter(externalVariableStorage, resultDoc);
			var queryExecutor = new QueryExecutor(_aggregateProperty.ServerCoreObjects.CacheItemType, formatter, externalVariableStorage, _aggregateProperty.LoggerFactory, _aggregateProperty.Variables);
			var executionPathVariable = _aggregateProperty.VariableStorage.GetVariable<ExecutionPathVariable>("ExecutionPath");
			var queryDefinition = parentKeysProvider.GetParentKeysQueryDefinition(executionPathVariable);

			queryExecutor.Execute(queryDefinition);

			//example - Item/Relationships/Item/Relationships/Item
			var xpath = new System.Text.StringBuilder("Item");
			// Follows only the first outgoing reference at each level, so two nested references
			// give Item/Relationships/Item/Relationships/Item.
			for (var incomingQueryReference = queryDefinition.QueryItem.OutgoingReferences.FirstOrDefault(); 
				incomingQueryReference != null; 
				incomingQueryReference = incomingQueryReference.ChildQueryItem.OutgoingReferences.FirstOrDefault())
			{
				xpath.Append("/Relationships/Item");
			}

			// Parent ids go into a set, so a parent reached along several paths appears only once.
			var parentIdList = new System.Collections.Generic.HashSet<string>();
			foreach(System.Xml.XmlElement parentElement in resultDoc.DocumentElement.SelectNodes(xpath.ToString()))
			{
				var id = parentElement.SelectSingleNode("id").InnerText;
				if(!parentIdList.Contains(id))
				{
					parentIdList.Add(id);
				}
			}

			return parentIdList.AsEnumerable();
		}

		private Formatters.StructuredXml CreateQueryDefinitionResultFormatter(VariableStorage variableStorage, System.Xml.XmlDocument formatterDoc)
		{
			// The formatter gets its own CacheProperties and a ShallowCopy of GetItemInternal
			// bound to it.
			var cacheProperties = new CacheProperties(_aggregateProperty.ServerCoreObjects.CacheProperties);

			var getItemInternal = _aggregateProperty.GetItemInternal.ShallowCopy(cacheProperties);
			var getItem = new GetItem(
				_aggregateProperty.Innovator,
				getItemInternal,
				cacheProperties,
				_aggregateProperty.ServerCoreObjects,
				variableStorage,
				_aggregateProperty.Variables,
				_aggregateProperty.LoggerFactory,
				false);

			return new Formatters.StructuredXml(formatterDoc.DocumentElement, getItem);
		}

		private bool IsPolySource(QueryItem queryItem, System.Collections.Generic.IEnumerable<string> polyItemTypes)
		{
			var itemTypeInfo = _aggregateProperty.ServerCoreObjects.CacheItemType.GetItemType(CriteriaType.Id, queryItem.ItemTypeId);
			return itemTypeInfo != null && polyItemTypes.Any(itemTypeName =>
			{
				// Poly type names missing from the cache are skipped. A match requires that the
				// poly type lists the item type's id in MorphaeRelatedIds.
				var parentItemTypeInfo = _aggregateProperty.ServerCoreObjects.CacheItemType.TryGetItemType(CriteriaType.Name, itemTypeName);
				return parentItemTypeInfo != null && parentItemTypeInfo.MorphaeRelatedIds.Contains(itemTypeInfo.Id);
			}
			);
		}
	}
}
