/*
 * After a promote, finds the items whose transition ends in the Preliminary state and clears data
 * tied to them: first the universal relationships through one command call with all ids, then the
 * conversion tasks through one command call per id. The first constructor builds the
 * universal-relationship command over a relationship family info aggregator assembled from cache
 * and database helpers, and the conversion task command over an Innovator for the same connection;
 * the second constructor takes both commands ready-made.
 */
using Aras.DerivedRelationships.BusinessLogic;
using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Aras.DerivedRelationships
{
	internal sealed class OnToPreliminaryAfterPromote : IInternalMethod
	{
		private readonly ICommand<DropUniversalRelationshipsByDerivedRelationshipContext> _dropUniversalRelationshipsCommand;
		private readonly ICommand<DropConversionTaskByRelationshipFamilyContext> _dropConversionTasksCommand;

		public OnToPreliminaryAfterPromote(
			IServerConnection serverConnection,
			ICache cache,
			IGetItem getItem,
			ICacheProperties cacheProperties,
			IXProperties xProperties,
			ICacheLifecycle cacheLifecycle,
			IGuidModule guid,
			IDatabase database,
			IErrorLookup errorLookup,
			ICacheItemType cacheItemType,
			IMethodEvaluator methodEvaluator)
		{
			Innovator innovator = new Innovator(serverConnection);
			var relationshipTypeInfoAggregator = new Cache.RelationshipFamilyInfoAggregator(
				new Cache.CacheRelationshipFamily(cache, database),
				new Cache.RelationshipFamilyEventHandlerCache(cache, database),
				cacheLifecycle,
				new QueryBuilder.Cache.QueryDefinition.QueryDefinitionCacheHelper(cache, innovator, getItem, cacheProperties, guid, xProperties, errorLookup),
				new Cache.QueryItemCache(cache, database),
				new Cache.FamilyElementCache(cache, database, new Cache.FamilyElementQueryItemCache(cache, database)));

			_dropUniversalRelationshipsCommand = new DropUniversalRelationshipsByDerivedRelationshipCommand(
				database,
				methodEvaluator,
				relationshipTypeInfoAggregator,
				cacheItemType);

			_dropConversionTasksCommand = new DropConversionTaskByRelationshipFamilyCommand(innovator);
		}

		public OnToPreliminaryAfterPromote(
			ICommand<DropUniversalRelationshipsByDerivedRelationshipContext> dropUniversalRelationshipsCommand,
			ICommand<DropConversionTaskByRelationshipFamilyContext> dropConversionTasksCommand)
		{
			_dropUniversalRelationshipsCommand = dropUniversalRelationshipsCommand;
			_dropConversionTasksCommand = dropConversionTasksCommand;
		}

		public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
		{
			// Keys of ItemTransitions are the item ids; the cast throws for any other event
			// argument type.
			List<string> relationshipFamilyIds = ((OnAfterPromoteEventArgs)eventData).ItemTransitions
				.Select(x => new
				{
					Id = x.Key,
					Transition = x.Value
				})
				.Where(x => IsPromotedToPreliminary(x.Transition))
				.Select(x => x.Id)
				.ToList();

			// Both steps run even when no item went to Preliminary: the drop command then gets an
			// empty list and the per-id loop does nothing.
			DropUniversalRelationships(relationshipFamilyIds);
			DropConversionTasks(relationshipFamilyIds);
		}

		private void DropUniversalRelationships(List<string> relationshipFamilyIds)
		{
			_dropUniversalRelationshipsCommand.Execute(new DropUniversalRelationshipsByDerivedRelationshipContext(relationshipFamilyIds));
		}

		private void DropConversionTasks(IEnumerable<string> relationshipFamilyIds)
		{
			foreach (var relationshipFamilyId in relationshipFamilyIds)
			{
				_dropConversionTasksCommand.Execute(new DropConversionTaskByRelationshipFamilyContext(relationshipFamilyId));
			}
		}

		/// <summary>
		/// Only the target state is compared, so a promotion to Preliminary from any state
		/// qualifies.
		/// </summary>
		private static bool IsPromotedToPreliminary(LifeCycleTransitionInfo transition)
		{
			return transition.ToState.Name == RelationshipFamilyLifeCycleState.Preliminary;
		}
	}
}
