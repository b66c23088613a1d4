/*
 * Picks the locking behavior for synchronization from the dr_SyncLockingBehaviour server variable.
 * The name is matched case-insensitively against two preset instances, and STRICT is used when
 * there is no usable name.
 */
using System.Collections.Generic;
using Aras.DerivedRelationships.Synchronization;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.DerivedRelationships.QrgLockingBehavior
{
	internal static class QrgLockingBehaviorCreator
	{
		/// <summary>
		/// The instances are static, so every caller that asks for a name gets the same object
		/// back.
		/// </summary>
		private static readonly Dictionary<string, IQrgLockingBehavior> LockingBehaviorByName = new Dictionary<string, IQrgLockingBehavior>
		{
			{ "DBNATIVE", new QrgLockingBehaviorDbNative() },
			{ "STRICT", new QrgLockingBehaviorStrict() },
		};

		private const string DefaultLockingBehavior = "STRICT";

		internal static IQrgLockingBehavior CreateQrgLockingBehavior
		(
			IInnovatorVariables variables
		)
		{
			// A null variable falls back to STRICT. An unknown value such as "Relaxed" is
			// upper-cased to RELAXED, misses the table, and also ends up as STRICT.
			string lockingBehaviorName = variables.GetVariableValue("dr_SyncLockingBehaviour")?? DefaultLockingBehavior;
			if (!LockingBehaviorByName.TryGetValue(lockingBehaviorName.ToUpperInvariant(), out IQrgLockingBehavior lockingBehavior))
			{
				lockingBehavior = LockingBehaviorByName[DefaultLockingBehavior];
			}
			return lockingBehavior;
		}
	}
}
