/*
 * Holds the cached snapshot of dr_RelationshipFamily rows. RelationshipFamilyList.GetInstance runs
 * RelationshipFamilyCommon's select, walks the data set and turns each row into a
 * RelationshipFamilyInfo. The result is exposed as a read-only collection stored under GetKey.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Data.SqlTypes;
using System.Linq;
using Aras.IOME;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.DerivedRelationships.Cache
{
  internal class RelationshipFamilyInfo
  {
    internal string Id { get; }
    internal string Name { get; }
    internal string QueryDefinitionId { get; }
    internal string StateId { get; }
    public DateTime ModifiedOn { get; }
    /// <summary>
    /// The raw column string: null when the read fell back to its default, an empty string for
    /// DBNull, otherwise the stored text.
    /// </summary>
    public string PersistentType { get; }

    internal RelationshipFamilyInfo(string id, string name, string queryDefinitionId, string stateId, DateTime modifiedOn, string persistentType)
    {
      Id = id;
      Name = name;
      QueryDefinitionId = queryDefinitionId;
      StateId = stateId;
      ModifiedOn = modifiedOn;
      PersistentType = persistentType;
    }

    internal static RelationshipFamilyInfo GetInstance(InnovatorDataSet rs)
    {
      var id = Utils.GetStringPropertyFromDb(Utils.DbColumnNameId, rs);
      var name = Utils.GetStringPropertyFromDb(RelationshipFamilyCommon.NameDbColumnName, rs);
      var queryDefinitionId = Utils.GetStringPropertyFromDb(RelationshipFamilyCommon.DbColumnNameQueryDefinitionId, rs);
      var stateId = Utils.GetStringPropertyFromDb(RelationshipFamilyCommon.DbColumnNameCurrentStateId, rs);
      // modified_on is converted with invariant culture through Utils.GetDatePropertyFromDb.
      var modifiedOn = Utils.GetDatePropertyFromDb(RelationshipFamilyCommon.DbColumnNameModifiedOn, rs);
      // Only this column uses the default-value read, which yields null instead of throwing when
      // the read raises ArgumentNullException.
      var persistentType = Utils.GetStringPropertyFromDbOrDefaultValue(RelationshipFamilyCommon.DbColumnNameDrsPersistentType, rs, null);

      return new RelationshipFamilyInfo(id, name, queryDefinitionId, stateId, modifiedOn, persistentType);
    }
  }

  internal class RelationshipFamilyList : ReadOnlyCollection<RelationshipFamilyInfo>, ICacheable
  {
    internal const string RegionId = "6D23A69755D945D09D0236CE82297E8F";
    internal RelationshipFamilyList(IList<RelationshipFamilyInfo> list) : base(list) { }

    internal static CacheItemTypeRegion GetItemTypeDependencies()
    {
      // The same two item types as the event-handler list's region, though only
      // dr_RelationshipFamily rows are loaded here.
      var cacheItemTypeRegion = new CacheItemTypeRegion(new[] { "dr_RelationshipFamily", "dr_FamilyEventHandler" }, RegionId);
      return cacheItemTypeRegion;
    }

    public string[] GetGuidsItemDependsOn() => this.Select(x => x.Id).ToArray();
    
    internal static ArrayList GetKey() => new(2) { $"RelationshipFamilyListKey", RegionId };

    internal static RelationshipFamilyList GetInstance(IInnovatorDatabase connection)
    {
      string relationshipFamilyStatement = RelationshipFamilyCommon.GetSelectStatement(connection);
      var relationshipFamilyInfoDataSet = connection.ExecuteSelectCommand(relationshipFamilyStatement, new InnovatorDBCommandParameterCollection());
      // Capacity comes from RowsNumber; the loop reads the current row before MoveNext, so the
      // first row is kept and the loop ends at Eof.
      var relationshipFamilyInfos = new List<RelationshipFamilyInfo>(relationshipFamilyInfoDataSet.RowsNumber);
      while (!relationshipFamilyInfoDataSet.Eof)
      {
        var relationshipFamilyInfo = RelationshipFamilyInfo.GetInstance(relationshipFamilyInfoDataSet);
        relationshipFamilyInfos.Add(relationshipFamilyInfo);
        relationshipFamilyInfoDataSet.MoveNext();
      }

      return new RelationshipFamilyList(relationshipFamilyInfos);
    }
  }
}
