using System;

namespace Aras.Server.Core
{
	/// <summary>
	/// One Life Cycle Transition row as the lifecycle cache holds it: the states it joins, the role
	/// identity that may take it and the methods run around it.
	/// </summary>
	[Serializable]
	public class LifeCycleTransitionInfo
	{
		public LifeCycleTransitionInfo(string id, LifeCycleStateInfo fromState, LifeCycleStateInfo toState,
			IdentityInfo role, bool getComment, CacheMethodInfo preMethod, CacheMethodInfo postMethod,
			bool executePostInTxn)
		{
			Id = id;
			FromState = fromState;
			ToState = toState;
			Role = role;
			GetComment = getComment;
			PreMethod = preMethod;
			PostMethod = postMethod;
			ExecutePostInTxn = executePostInTxn;
		}

		public string Id { get; }
		public LifeCycleStateInfo FromState { get; }
		public LifeCycleStateInfo ToState { get; }
		public IdentityInfo Role { get; }
		/// <summary>Whether the promotion asks the user for a comment.</summary>
		public bool GetComment { get; }
		public CacheMethodInfo PreMethod { get; }
		public CacheMethodInfo PostMethod { get; }
		/// <summary>Whether the post method runs inside the promotion's transaction.</summary>
		public bool ExecutePostInTxn { get; }
	}
}
