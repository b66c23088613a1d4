/*
 * Translates a classified-by-xClass call in a policy into SQL. It adds a LEFT JOIN onto the
 * item-to-xClass link table to the shared context's join set, and it returns a condition that
 * holds when that join found a row. Subclasses supply the target alias, the id expression of the
 * item being tested and that item's type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aras.QueryBuilder;
using Aras.Server.Core.DBClasses;
using static System.FormattableString;

namespace Aras.Server.Core.AccessControl.Mandatory
{
	internal abstract class IsClassifiedByXClassMethodCodeGenerator : IMethodCodeGenerator
	{
		private readonly ICacheItemType _itemTypeCache;
		private readonly ICacheXProperties _cacheXProperties;

		protected abstract string TargetTableAlias { get; }
		protected abstract string TargetItemIdSqlClause { get; }

		protected abstract ItemTypeInfo GetCallTargetItemType(MethodCallExpression expression, MethodGeneratorContext context);

		protected IsClassifiedByXClassMethodCodeGenerator(ICacheItemType itemTypeCache, ICacheXProperties cacheXProperties)
		{
			_itemTypeCache = itemTypeCache;
			_cacheXProperties = cacheXProperties;
		}

		public string Generate(MethodCallExpression expression, MethodGeneratorContext context)
		{
			// The call must have exactly one argument: Single throws on any other count, and the
			// cast fails when the argument is not a constant. The id goes through the id check
			// before it is placed in SQL.
			var xClassId = ((Constant)expression.Parameters.Single()).Value;
			GuidModuleInternal.IsIdValid(xClassId, true);

			var classificationTableName = SqlQueryHelper.GetSafeDbObjectName("xClassifiableItem_xClass");
			// The alias is built from the target alias, the classification tree name and the
			// xClass name, so each xClass gets its own join. Repeating the same xClass produces
			// identical join text.
			var classificationTableAlias = GenerateIsClassifiedByXClassAlias(xClassId);
			var callTargetItemType = GetCallTargetItemType(expression, context);

			var joinPredicate = string.Join(" AND ", new List<string>
			{
				GenerateConcretePolySourcePredicate(classificationTableAlias, callTargetItemType),
				Invariant($"{classificationTableAlias}.SOURCE_ID = {TargetItemIdSqlClause}"),
				Invariant($"{classificationTableAlias}.RELATED_ID = N'{SqlQueryHelper.EscapeString(xClassId)}'")
			});

			context.JoinStatements.Add(Invariant($"LEFT JOIN [innovator].{classificationTableName} AS {classificationTableAlias} ON {joinPredicate}"));

			// LEFT JOIN keeps unclassified items in the result; a non-null id on the joined link
			// row is what marks the item as classified.
			return Invariant($"{classificationTableAlias}.id IS NOT NULL");
		}

		private string GenerateIsClassifiedByXClassAlias(string xClassId)
		{
			var xClassInfo = _cacheXProperties.GetXClassInfo(xClassId);
			var xClassificationInfo = _cacheXProperties.GetXClassificationTreeInfo(xClassInfo.SourceId);

			return SqlQueryHelper.GetSafeDbObjectName($"{TargetTableAlias}_IS_CLASSIFIED_BY_{xClassificationInfo.Name}_{xClassInfo.Name}");
		}

		private string GenerateConcretePolySourcePredicate(string xClassAlias, ItemTypeInfo classifiableItemType)
		{
			// When a '<type name>_xClass' relationship type exists, the link row's ITEMTYPE must
			// equal that type's id; for a type named Part, for example, the lookup is
			// 'Part_xClass'.
			var concreteRelationshipItemType = GetConcreteRelationshipItemType(classifiableItemType);
			if (concreteRelationshipItemType == null) // means that inner relationship is the same as relationship for mentioned <classifiable item_x_class>
			{
				return "1 = 1";
			}

			return Invariant($"{xClassAlias}.ITEMTYPE = N'{SqlQueryHelper.EscapeString(concreteRelationshipItemType.Id)}'");
		}

		private ItemTypeInfo GetConcreteRelationshipItemType(ItemTypeInfo classifiableItemType)
		{
			var relationshipName = classifiableItemType.Name + "_xClass";
			return _itemTypeCache.TryGetItemType(CriteriaType.Name, relationshipName);
		}
	}
}
