/*
 * Rejects relationship families whose stored query definitions use condition operations that are
 * not supported. For each dr_RelationshipFamily matched by the request's id and idlist, it loads
 * the qry_QueryDefinition with its query items and references, then parses it. It walks the query
 * item graph from the root and hands every condition it meets to a visitor. The visitor throws
 * InvalidOperationException for a Count or for a property named with the QB_ prefix. Main turns
 * that exception into a server error looked up as dr_InvalidConditionInQueryDefinition. The
 * visited set is an instance field that is cleared before each definition, so all calls on one
 * instance share it.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Aras.IOM;
using Aras.QueryBuilder;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.AccessControl.Domain;
using System.Globalization;
using System.Security;

namespace Aras.DerivedRelationships
{
	internal sealed class ValidateSupportedOperationsInQueryDefinitionConditions : IInternalMethod
	{
		private readonly Innovator _innovator;
		private readonly IErrorLookup _errorLookup;

		private readonly ICacheProperties _cacheProperties;
		private readonly IGuidModule _guid;
		private readonly IXProperties _xProperties;

		public ValidateSupportedOperationsInQueryDefinitionConditions(
			IServerConnection iomConnection,
			IErrorLookup errorLookup,

			ICacheProperties cacheProperties,
			IGuidModule guidModule,
			IXProperties xProperties)
		: this(IomFactory.CreateInnovator(iomConnection), errorLookup, cacheProperties, guidModule, xProperties)
		{}

		public ValidateSupportedOperationsInQueryDefinitionConditions(
			Innovator innovator,
			IErrorLookup errorLookup,
			ICacheProperties cacheProperties,
			IGuidModule guidModule,
			IXProperties xProperties)
		{
			_innovator = innovator;
			_errorLookup = errorLookup;
			_cacheProperties = cacheProperties;
			_guid = guidModule;
			_xProperties = xProperties;
		}

		public void Main(
			XmlDocument inDom,
			XmlDocument outDom,
			object eventData
		)
		{
			var itemNode = Soap.GetNotNullRequestItem(inDom, _errorLookup);
			var relationshipItem = _innovator.newItem();
			relationshipItem.dom = inDom;
			relationshipItem.node = itemNode;

			// The lookup filters by both the request's id and its idlist attribute, and selects
			// only id and query_definition_id.
			var derivedRelationship = _innovator.newItem("dr_RelationshipFamily", "get");
			derivedRelationship.setID(relationshipItem.getID());
			derivedRelationship.setAttribute("idlist", relationshipItem.getAttribute("idlist"));
			derivedRelationship.setAttribute("select", "id, query_definition_id");
			var derivedRelationships = derivedRelationship.apply();
			for (var i = 0; i < derivedRelationships.getItemCount(); i++)
			{
			var queryDefinitionId = derivedRelationships.getItemByIndex(i).getProperty("query_definition_id");
			// The set is cleared because it still holds entries from the previous definition.
			// Without this, items in a later definition that reuse a RefId would be skipped.
			_visitedQueryItemsRefIds.Clear();

			var qbInnovator = relationshipItem.newItem();
			var queryDefinitionAmlPlaceholder = @"<AML>
	<Item action=""get"" id=""{0}"" type=""qry_QueryDefinition"">
		<Relationships>
			<Item type=""qry_QueryItem"" action=""get"" />
			<Item type=""qry_QueryReference"" action=""get"" />
		</Relationships>
	</Item>
</AML>";
			// SecurityElement.Escape turns XML special characters in the id into entities, so the
			// id cannot break the attribute's quoting.
			qbInnovator.loadAML(
				string.Format(
					CultureInfo.InvariantCulture,
					queryDefinitionAmlPlaceholder,
					SecurityElement.Escape(queryDefinitionId)
				)
			);
			qbInnovator = qbInnovator.apply();

			var queryDefinitionParser = new QueryDefinitionParser(
				new PropertyInfoPropertiesProvider(_cacheProperties, _guid, _errorLookup, _xProperties)
			);

			var validateSupportedOperationsVisitor = new ValidateSupportedOperationsVisitor();
			// Parsing runs outside the try block, so parse failures propagate unchanged and are
			// not reported as invalid conditions.
			var queryDefinition = queryDefinitionParser.Parse(qbInnovator);

			try
			{
				VisitQueryItemCondition(queryDefinition.QueryItem, validateSupportedOperationsVisitor);
			}
			catch (Exception e) when (e is InvalidOperationException)
			{
				throw new InnovatorServerException(_errorLookup.Lookup("dr_InvalidConditionInQueryDefinition"));
			}
			}

		}

		/// <summary>
		/// Holds the RefIds of query items already walked, so shared or cyclic references do not
		/// recurse forever.
		/// </summary>
		private readonly HashSet<string> _visitedQueryItemsRefIds = new HashSet<string>();
		/// <summary>
		/// Visits the item's own condition and then the condition on each incoming and outgoing
		/// reference. It recurses into each child not yet seen. A reference's condition is still
		/// offered when its child was already visited.
		/// </summary>
		private void VisitQueryItemCondition(QueryItem queryItem, ExpressionVisitor visitor)
		{
			queryItem.Condition?.Accept(visitor);
			// The item is marked before its references are followed, so a reference leading back
			// to it does not walk it again.
			_visitedQueryItemsRefIds.Add(queryItem.RefId);

			foreach (var incomingReference in queryItem.IncomingReferences)
			{
				incomingReference.Condition?.Accept(visitor);
				if (!_visitedQueryItemsRefIds.Contains(incomingReference.ChildQueryItem.RefId))
				{
					VisitQueryItemCondition(incomingReference.ChildQueryItem, visitor);
				}
			}
			foreach (var outgoingReference in queryItem.OutgoingReferences)
			{
				outgoingReference.Condition?.Accept(visitor);
				if (!_visitedQueryItemsRefIds.Contains(outgoingReference.ChildQueryItem.RefId))
				{
					VisitQueryItemCondition(outgoingReference.ChildQueryItem, visitor);
				}
			}
		}

		/// <summary>
		/// Rejects two cases: Count nodes, and properties whose names start with QB_. All other
		/// expression kinds have empty overrides and pass.
		/// </summary>
		private sealed class ValidateSupportedOperationsVisitor : ExpressionVisitor
		{
			public override void Visit(QueryBuilder.Count value)
			{
				throw new InvalidOperationException();
			}

			public override void Visit(QueryBuilder.Property value)
			{
				// A null property gives an empty name, which does not match the prefix and so
				// passes.
				var propertyName = value?.QueryItemProperty.Name ?? string.Empty;
				if (propertyName.StartsWith("QB_", StringComparison.Ordinal))
				{
					throw new InvalidOperationException();
				}
			}

			/// <summary>
			/// This and the overrides that follow do nothing, which lets these expression kinds
			/// through without error.
			/// </summary>
			public override void Visit(AndExpression expression)
			{}

			public override void Visit(OrExpression expression)
			{}

			public override void Visit(NotExpression expression)
			{}

			public override void Visit(EqualExpression expression)
			{ }

			public override void Visit(NotEqualExpression expression)
			{ }

			public override void Visit(GreaterExpression expression)
			{ }

			public override void Visit(LessExpression expression)
			{ }

			public override void Visit(GreaterOrEqualExpression expression)
			{ }

			public override void Visit(LessOrEqualExpression expression)
			{ }

			public override void Visit(LikeExpression expression)
			{ }

			public override void Visit(TrueExpression expression)
			{ }

			public override void Visit(FalseExpression expression)
			{ }

			public override void Visit(NullExpression expression)
			{ }

			public override void Visit(ExistsExpression expression)
			{ }

			public override void Visit(MethodCallExpression expression)
			{ }

			public override void Visit(InExpression expression)
			{ }

			public override void Visit(Constant value)
			{ }

			public override void Visit(Variable value)
			{ }

			public override void Visit(QueryBuilder.DataModel.Any value)
			{ }

			public override void Visit(QueryBuilder.DataModel.All value)
			{ }
		}
	}
}
