/*
 * Builds workflow process and activity objects from database rows, and defines the event-argument
 * types that write workflow event data onto an item XML element. The two parsers read named
 * columns from an IInnovatorDataSet, turning null into an empty string for optional text columns.
 * The event-argument classes share one base that stores the activity, event type, current and new
 * assignment and delegate target. Each subclass overrides AddRequiredPropertiesToItem and calls
 * the base first, so WorkflowEvent is written before any assignment ids it adds.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Microsoft.VisualBasic.CompilerServices;
using System.Collections;
using System.Diagnostics;
using Aras.Server.Workflow.Abstractions.Internal;

namespace Aras.Workflow
{
	/// <summary>
	/// A set of helper functions for Aras Server Workflow.
	/// </summary>
	internal static class WorkflowProcessActivityHelper
	{
		internal static WorkflowProcessActivity ParseFromDataSet(IInnovatorDataSet rs)
		{
			// id and name are passed as read and may be null; state, subflow, managed_by_id and
			// escalate_to become empty strings when null. Each flag is read through the indexer
			// with false as its second argument, and the result is converted with
			// Conversions.ToBoolean.
			WorkflowProcessActivity activity = new WorkflowProcessActivity(
				rs.GetValue<string>("id"), rs.GetValue<string>("name"), rs.GetValue<string>("state") ?? string.Empty, rs.GetValue<string>("subflow") ?? string.Empty, 
				rs.GetValue<string>("managed_by_id") ?? string.Empty, rs.GetValue<string>("escalate_to") ?? string.Empty, 
				Conversions.ToBoolean(rs["wait_for_all_votes", false]), Conversions.ToBoolean(rs["wait_for_all_inputs", false]), 
				Conversions.ToBoolean(rs["can_delegate", false]), Conversions.ToBoolean(rs["can_refuse", false]), 
				Conversions.ToBoolean(rs["is_start", false]), Conversions.ToBoolean(rs["is_end", false]), 
				Conversions.ToBoolean(rs["is_auto", false]));
			return activity;
		}
	}

	internal static class WorkflowProcessHelper
	{
		internal static WorkflowProcess ParseProcessFromDataSet(IInnovatorDataSet rs)
		{
			// state and created_by_id are passed as read and may be null; sub_of, process_owner
			// and locked_by_id become empty strings when null.
			WorkflowProcess wfProcess = new WorkflowProcess(rs.GetValue<string>("id"), rs.GetValue<string>("name"), rs.GetValue<string>("sub_of") ?? string.Empty, 
				rs.GetValue<string>("state"), rs.GetValue<string>("process_owner") ?? string.Empty, rs.GetValue<string>("created_by_id"), 
				rs.GetValue<string>("locked_by_id") ?? string.Empty);
			return wfProcess;
		}
	}

	/// <summary>
	/// Event arguments that also carry the workflow paths offered for a vote.
	/// </summary>
	internal sealed class EventWithPathToVoteImpl : WorkflowEventArgsImpl, IEventWithPathToVoteImpl
	{
		readonly WorkflowProcessPath[] _pathsToVote;

		/// <summary>
		/// Each read wraps the stored array in a new read-only view over the same array, so callers
		/// cannot replace its elements through this property.
		/// </summary>
		public System.Collections.Generic.IList<WorkflowProcessPath> VotePaths => new System.Collections.ObjectModel.ReadOnlyCollection<WorkflowProcessPath>(_pathsToVote);

		internal EventWithPathToVoteImpl(
			WorkflowProcessActivity activity, WorkflowEvent eventType, ActivityAssignment activityAssignment, ActivityAssignment toActivityAssignment,
			string delegateTo, WorkflowProcessPath[] pathsToVote) 
			: base(activity, eventType, activityAssignment, toActivityAssignment, delegateTo)
		{
			// The array reference is stored as given; a null array makes every VotePaths read
			// throw ArgumentNullException.
			_pathsToVote = pathsToVote;
		}
		
		public override void AddRequiredPropertiesToItem(XmlElement item)
		{
			base.AddRequiredPropertiesToItem(item);

			// Only the first path's name is written, so at least one vote path is needed; an empty
			// array throws ArgumentOutOfRangeException here.
			XmlItem.SetItemProperty(item, "Path", VotePaths[0].Name);
			// AssignmentId is written only when a current assignment was supplied.
			if (CurrentAssignment != null)
			{
				XmlItem.SetItemProperty(item, "AssignmentId", CurrentAssignment.Id);
			}
		}
	}

	internal sealed class EventWithPublicAssignementWithNoValidationImpl : WorkflowEventArgsImpl
	{
		internal EventWithPublicAssignementWithNoValidationImpl(WorkflowProcessActivity activity, WorkflowEvent eventType, ActivityAssignment activityAssignment, ActivityAssignment toActivityAssignment = null, string delegateTo = null) : base(activity, eventType, activityAssignment, toActivityAssignment, delegateTo)
		{
		}
		
		public override void AddRequiredPropertiesToItem(XmlElement item)
		{
			base.AddRequiredPropertiesToItem(item);

			// No null check here, so this type needs a current assignment; a null one throws
			// NullReferenceException when properties are added.
			XmlItem.SetItemProperty(item, "AssignmentId", CurrentAssignment.Id);
		}
	}

	internal sealed class OnCloseEventArgsImpl : WorkflowEventArgsImpl
	{
		internal OnCloseEventArgsImpl(WorkflowProcessActivity activity, WorkflowEvent eventType, ActivityAssignment activityAssignment, ActivityAssignment toActivityAssignment = null, string delegateTo = null) 
			: base(activity, eventType, activityAssignment, toActivityAssignment, delegateTo)
		{
		}
		
		public override void AddRequiredPropertiesToItem(XmlElement item)
		{
			base.AddRequiredPropertiesToItem(item);
			// A close event may come without an assignment, in which case only WorkflowEvent is
			// written.
			if (this.CurrentAssignment != null)
			{
				XmlItem.SetItemProperty(item, "AssignmentId", this.CurrentAssignment.Id);
			}
		}
	}

	internal sealed class OnDelegateEventArgsImpl : WorkflowEventArgsImpl
	{
		internal OnDelegateEventArgsImpl(WorkflowProcessActivity activity, WorkflowEvent eventType, ActivityAssignment activityAssignment, ActivityAssignment toActivityAssignment = null, string delegateTo = null) : base(activity, eventType, activityAssignment, toActivityAssignment, delegateTo)
		{
		}
		
		public override void AddRequiredPropertiesToItem(XmlElement item)
		{
			base.AddRequiredPropertiesToItem(item);
			if (this.CurrentAssignment != null)
			{
				XmlItem.SetItemProperty(item, "AssignmentId", this.CurrentAssignment.Id );
			}
			// ToAssignmentId is always written, so callers must pass toActivityAssignment despite
			// its default of null.
			XmlItem.SetItemProperty(item, "ToAssignmentId", this.NewAssignment.Id);
		}
	}

	/// <summary>
	/// Base event arguments; on its own it writes only the event name onto the item.
	/// </summary>
	internal class WorkflowEventArgsImpl : IWorkflowEventArgsImplementation
	{
		/// <summary>
		/// Shorthand for events with no assignments and no delegation target; all three are left
		/// null.
		/// </summary>
		internal WorkflowEventArgsImpl(WorkflowProcessActivity activity, WorkflowEvent eventType) : this(activity, eventType, null, null, null)
		{
		}
		
		internal WorkflowEventArgsImpl(WorkflowProcessActivity activity, WorkflowEvent eventType, ActivityAssignment activityAssignment, ActivityAssignment toActivityAssignment, string delegateTo)
		{
			Activity = activity;
			EventType = eventType;
			CurrentAssignment = activityAssignment;
			NewAssignment = toActivityAssignment;
			DelegateTo = delegateTo;
		}

		public virtual void AddRequiredPropertiesToItem(XmlElement item)
		{
			XmlItem.SetItemProperty(item, "WorkflowEvent", EventName);
		}
		
		public WorkflowProcessActivity Activity { get; }

		public string DelegateTo { get; }

		public virtual ActivityAssignment CurrentAssignment { get; }

		public virtual ActivityAssignment NewAssignment { get; }

		/// <summary>
		/// Computed on each read from EventType, so it always matches the stored event.
		/// </summary>
		public string EventName => EventType.WorkflowEventToString();

		public WorkflowEvent EventType { get; }
	}
}

namespace Aras.Server.Core
{
	internal class WorkflowInternal
	{ }
}
