/*
 * Sets up the shared saver base for an activation pass limited to a single relationship family. It
 * reports the Activate kind and passes the add and delete sets through unchanged as event
 * arguments. Its persist step is empty, and it supplies no system temporary relationships info.
 * The family filter keeps only persistent families whose Id equals the constructor's id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aras.DerivedRelationships.Api;
using Aras.DerivedRelationships.Cache;
using Aras.DerivedRelationships.DataModel;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Item = Aras.IOM.Item;

namespace Aras.DerivedRelationships.Persistence
{
	internal class ActivationQrgDataSaver : BaseQrgDataSaver
	{
		private readonly string _relationshipFamilyId;

		public ActivationQrgDataSaver
		(
			UnidrRecordProvider unidrRecordProvider,
			IQueryBuilderQualifier qualifier,
			IMethodEvaluator methodEvaluator,
			IRelationshipFamilyInfoAggregator relationshipFamilyInfoAggregator,
			ICacheItemType cacheItemType,
			string relationshipFamilyId
		) : base
		(
			unidrRecordProvider,
			qualifier,
			methodEvaluator,
			relationshipFamilyInfoAggregator,
			cacheItemType
		)
		{
			_relationshipFamilyId = relationshipFamilyId;
		}

		protected override PersistenceKind PersistenceKind
		{
			get
			{
				return PersistenceKind.Activate;
			}
		}

		protected override Tuple<HashSet<UnidrRecord>, HashSet<UnidrRecord>> PrepareEventArguments
		(
			HashSet<UnidrRecord> unidrInfosToAdd,
			HashSet<UnidrRecord> unidrInfosToDelete
		)
		{
			return new Tuple<HashSet<UnidrRecord>, HashSet<UnidrRecord>>(unidrInfosToAdd, unidrInfosToDelete);
		}

		protected override void PersistImplementation
		(
			HashSet<UnidrRecord> unidrInfosToAdd,
			HashSet<UnidrRecord> unidrInfosToDelete
		)
		{}

		protected override IEnumerable<RelationshipFamily> GetRelationshipFamilies()
		{
			// The comparison is ordinal and so case-sensitive: an id that differs only in letter
			// case matches no family, and the sequence comes back empty.
			return _relationshipFamilyInfoAggregator.GetRelationshipFamilies(PersistentType.Persistent).Where(drf =>string.Equals(drf.Id, _relationshipFamilyId, StringComparison.Ordinal)
			);
		}

		protected override SystemTemporaryRelationshipsInfo GetSystemTemporaryRelationshipsInfo()
		{
			return null;
		}
	}
}
