/*
 * Computes a PersistingStatus for a relationship family from its conversion tasks. Ask finds the
 * persistent family, rejects unknown or Preliminary families and loads the family's conversion
 * tasks. With no tasks it reports 100 percent complete with no departures; otherwise it summarises
 * only the newest remediation batch. Task details come from the AML stored in each task's
 * UserData, and creation dates are parsed in the session time zone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aras.ConversionFramework.Models;
using Aras.DerivedRelationships.BusinessLogic;
using Aras.DerivedRelationships.Cache;
using Aras.DerivedRelationships.DataModel;
using Aras.IOM;
using Aras.Server.Core;
using I18N = Aras.I18NUtils.DateTimeConverter;

namespace Aras.DerivedRelationships;

internal sealed class GetPersistingStatusQuery : IQuery<GetPersistingStatusContext, PersistingStatus>
{
	private readonly Innovator _innovator;
	private readonly IRelationshipFamilyInfoAggregator _relationshipFamilyInfoAggregator;
	private readonly IQuery<FindConversionTasksForRelationshipFamilyContext, IReadOnlyCollection<ConversionTask>> _conversionTasksQuery;

	public GetPersistingStatusQuery(Innovator innovator, IRelationshipFamilyInfoAggregator relationshipFamilyInfoAggregator, IQuery<FindConversionTasksForRelationshipFamilyContext, IReadOnlyCollection<ConversionTask>> conversionTasksQuery)
	{
		_innovator = innovator;
		_relationshipFamilyInfoAggregator = relationshipFamilyInfoAggregator;
		_conversionTasksQuery = conversionTasksQuery;
	}

	public PersistingStatus Ask(GetPersistingStatusContext context)
	{
		if (context == null)
		{
			throw new ArgumentNullException(nameof(context));
		}

		string relationshipFamilyId = context.RelationshipFamilyId;
		RelationshipFamily? relationshipFamily = _relationshipFamilyInfoAggregator.GetRelationshipFamilies(PersistentType.Persistent)
			.FirstOrDefault(f => f.Id == relationshipFamilyId);
		if (relationshipFamily == null)
		{
			// Unlike the departure ID lookup, an unknown family here throws ItemNotFoundException
			// instead of yielding an empty result.
			throw new ItemNotFoundException();
		}

		if (relationshipFamily.State.Name == RelationshipFamilyLifeCycleState.Preliminary)
		{
			throw new InvalidOperationException("Persisting status can not calculated for Relationship Family in Preliminary state.");
		}

		IReadOnlyCollection<ConversionTask> tasks = _conversionTasksQuery.Ask(new FindConversionTasksForRelationshipFamilyContext(relationshipFamilyId));
		if (tasks.Any())
		{
			return CreatePersistingStatus(relationshipFamily, tasks);
		}

		return CreatePersistingStatus(relationshipFamily);
	}

	/// <summary>
	/// Used when the family has no conversion task: complete, with no departures, starting at the
	/// family's last modification. The end date is that modification only when the family is
	/// Active.
	/// </summary>
	private static PersistingStatus CreatePersistingStatus(RelationshipFamily relationshipFamily)
	{
		DateTime? endDate = relationshipFamily.State.Name == RelationshipFamilyLifeCycleState.Active ? relationshipFamily.ModifiedOn : null;

		return new PersistingStatus(
			100,
			0,
			relationshipFamily.ModifiedOn,
			endDate,
			new List<string>());
	}

	private PersistingStatus CreatePersistingStatus(RelationshipFamily relationshipFamily, IReadOnlyCollection<ConversionTask> tasks)
	{
		// Tasks are grouped by the remediation_created_on value in their UserData, and only the
		// group with the greatest key is kept. Tasks without the property share the empty key,
		// which sorts lowest, so any remediation batch takes precedence over them. Keys are
		// compared as strings, not as parsed dates.
		var orderedTasks = tasks
			.GroupBy(t => GetRemediationCreatedOn(t))
			.OrderByDescending(group => group.Key)
			.First()
			.ToList();

		// Integer arithmetic truncates: 2 succeeded out of 3 gives 200 / 3 = 66. The chosen group
		// always holds at least one task, so the divisor is never zero.
		int percentComplete = orderedTasks.Count(t => t.Status == ConversionTaskStatusType.Succeeded) * 100 / orderedTasks.Count;
		// Split departure IDs are counted across all tasks in the group without removing
		// duplicates. An empty departure_ids value still counts as one entry.
		int departureCount = orderedTasks.SelectMany(FetchDepartureIds).Count();
		// The start date is the earliest task creation time within the chosen group, not across
		// all tasks.
		DateTime startDate = orderedTasks.Min(t => GetCreatedOn(t));
		DateTime? endDate = relationshipFamily.State.Name == RelationshipFamilyLifeCycleState.Active ? relationshipFamily.ModifiedOn : null;
		// Discarded tasks are reported as failed as well.
		List<string> failedConversionTasks = orderedTasks.Where(t => t.Status == ConversionTaskStatusType.Failed || t.Status == ConversionTaskStatusType.Discarded).Select(t => t.ID).ToList();

		return new PersistingStatus(
			percentComplete,
			departureCount,
			startDate,
			endDate,
			failedConversionTasks);
	}

	/// <summary>
	/// Reads the time zone on every call and parses the task item's created_on against it.
	/// </summary>
	private DateTime GetCreatedOn(ConversionTask task)
	{
		string serverTimeZone = _innovator.getI18NSessionContext().GetTimeZone();
		string utcDateTimeString = task.Item.getProperty("created_on");

		return I18N.ParseFromLocal(serverTimeZone, utcDateTimeString);
	}

	/// <summary>
	/// Each call parses the task's UserData AML into a fresh item. A missing property yields an
	/// empty string, which is the lowest grouping key.
	/// </summary>
	private string GetRemediationCreatedOn(ConversionTask task)
	{
		string taskItemSerialized = task.UserData;
		Item taskItem = _innovator.newItem();
		taskItem.loadAML(taskItemSerialized);

		return taskItem.getProperty("remediation_created_on", string.Empty);
	}

	/// <summary>
	/// Parses UserData again on its own, independently of GetRemediationCreatedOn. A missing
	/// departure_ids yields one empty entry after the split.
	/// </summary>
	private IEnumerable<string> FetchDepartureIds(ConversionTask task)
	{
		string taskItemSerialized = task.UserData;
		Item taskItem = _innovator.newItem();
		taskItem.loadAML(taskItemSerialized);

		return taskItem.getProperty("departure_ids", string.Empty).Split(',');
	}
}
