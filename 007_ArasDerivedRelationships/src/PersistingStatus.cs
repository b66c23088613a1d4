/*
 * Immutable record of progress figures, a start date, an optional end date and the ids of failed
 * conversion tasks; every value is set once by the constructor and exposed through get-only
 * properties.
 */
using System;
using System.Collections.Generic;

namespace Aras.DerivedRelationships
{
	internal sealed class PersistingStatus
	{
		public int PercentComplete { get; }

		public int DeparturesCount { get; }

		public DateTime StartDate { get; }

		public DateTime? EndDate { get; }

		public IReadOnlyCollection<string> FailedConversionTasksIds { get; }

		public PersistingStatus(
			int percentComplete,
			int departuresCount,
			DateTime startDate,
			DateTime? endDate,
			IReadOnlyCollection<string> failedConversionTasksIds)
		{
			PercentComplete = percentComplete;
			DeparturesCount = departuresCount;
			StartDate = startDate;
			EndDate = endDate;
			FailedConversionTasksIds = failedConversionTasksIds;
		}
	}
}
