/*
 * Removes universal relationship data for a set of relationship families. It builds a
 * DeactivationQrgDataSaver over an empty record provider and the families from the context, then
 * calls Persist once. The database is wrapped in a Lazy, so it is resolved only if the provider
 * needs it.
 */
using System;
using System.Collections.Generic;

using Aras.DerivedRelationships.Cache;
using Aras.DerivedRelationships.Persistence;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.DerivedRelationships
{
  internal sealed class DropUniversalRelationshipsByDerivedRelationshipCommand : ICommand<DropUniversalRelationshipsByDerivedRelationshipContext>
  {
    private readonly IDatabase _database;
    private readonly IMethodEvaluator _methodEvaluator;
    private readonly IRelationshipFamilyInfoAggregator _relationshipFamilyInfoAggregator;
    private readonly ICacheItemType _cacheItemType;

    public DropUniversalRelationshipsByDerivedRelationshipCommand(
      IDatabase database,
      IMethodEvaluator methodEvaluator,
      IRelationshipFamilyInfoAggregator relationshipFamilyInfoAggregator,
      ICacheItemType cacheItemType)
    {
      _database = database;
      _methodEvaluator = methodEvaluator;
      _relationshipFamilyInfoAggregator = relationshipFamilyInfoAggregator;
      _cacheItemType = cacheItemType;
    }

    public void Execute(DropUniversalRelationshipsByDerivedRelationshipContext context)
    {
      if (context == null)
      {
        throw new ArgumentNullException("context");
      }

      // The family ids reach the saver only through this constructor; the record provider starts
      // with an empty id list.
      var qrgDataSaver = new DeactivationQrgDataSaver(
        new EmptyUnidrRecordProvider(
          new Lazy<IInnovatorDatabase>(() => _database.InnDatabase),
          new List<string>()),
        null,
        _methodEvaluator,
        _relationshipFamilyInfoAggregator,
        _database,
        context.RelationshipFamilyIds,
        _cacheItemType);

      // Persist is called once with all three arguments null, so nothing beyond what the saver was
      // constructed with is supplied here.
      qrgDataSaver.Persist(null, null, null);
    }
  }
}
