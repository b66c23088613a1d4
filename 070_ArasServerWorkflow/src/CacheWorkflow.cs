/*
 * Returns workflow map info, activity template lists and default-workflow values through the
 * shared cache. Each method builds a key from its arguments and passes CacheDriver a lambda that
 * builds the entry from the Innovator database. The class attributes list the metadata item types
 * each cached type depends on, through that type's GetItemTypeDependencies.
 */
using System;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow
{
	[CacheDependency(CacheSegmentType.Metadata, typeof(WorkflowMapInfo), nameof(WorkflowMapInfo.GetItemTypeDependencies))]
	[CacheDependency(CacheSegmentType.Metadata, typeof(ActivityTemplateList), nameof(ActivityTemplateList.GetItemTypeDependencies))]
	[CacheDependency(CacheSegmentType.Metadata, typeof(DefaultWorkflowInfo), nameof(DefaultWorkflowInfo.GetItemTypeDependencies))]
	internal class CacheWorkflow : ICacheWorkflow, ICacheWorkflowPublic
	{
		private readonly ICache _cache;
		private readonly IDatabase _database;
		private readonly IErrorLookup _errorLookup;

		public CacheWorkflow(ICache cache, IDatabase database, IErrorLookup errorLookup)
		{
			_cache = cache;
			_database = database;
			_errorLookup = errorLookup;
		}

		public WorkflowMapInfo GetWorkflowMapInfo(CriteriaType criteriaType, string criteriaValue)
		{
			// Only Name and Id criteria are accepted; any other value throws before the cache is
			// used.
			if (criteriaType != CriteriaType.Name && criteriaType != CriteriaType.Id)
			{
				throw new ArgumentOutOfRangeException(nameof(criteriaType));
			}

			return _cache.CacheDriver(
				WorkflowMapInfo.GetKey(criteriaType, criteriaValue),
				list => WorkflowMapInfo.GetInstance(criteriaType, criteriaValue, _errorLookup, _database.InnDatabase));
		}

		public ActivityTemplateList GetActivityTemplateList(string workflowMapId)
		{
			return _cache.CacheDriver(
				ActivityTemplateList.GetKey(workflowMapId),
				list => ActivityTemplateList.GetInstance(workflowMapId, _database.InnDatabase));
		}

		public string GetDefaultWorkflow(string id)
		{
			// A null or empty id returns null without using the cache.
			if (string.IsNullOrEmpty(id))
			{
				return null;
			}

			// Returns the cached info's Value rather than the info object.
			return _cache.CacheDriver(
				DefaultWorkflowInfo.GetKey(id),
				list => DefaultWorkflowInfo.GetInstance(id, _database.InnDatabase)).Value;
		}
	}
}
