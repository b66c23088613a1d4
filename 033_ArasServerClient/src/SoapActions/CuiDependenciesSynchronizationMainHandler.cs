/*
 * Keeps the Morphae relationships of the CuiDependency ItemType in step with changes to
 * CommandBarSectionDependency rows. Invoke reads the action attribute of the incoming item and
 * queries the dependency table to see whether other rows share a related id. From that it decides
 * whether a Morphae row is added, deleted or swapped. Every change is sent through the action
 * processor as an ApplyAmlExtension that fills one of the AML templates below.
 */
using System.Linq;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Client.Abstractions.Internal;

namespace Aras.Server.Client.SoapActions
{
  internal sealed class CuiDependenciesSynchronizationMainHandler : IActionHandler<CuiDependenciesSynchronizationMain>
  {
    /// <summary>
    /// Arguments: {0} is the ItemType id, {1} the new Morphae id and {2} the related id.
    /// </summary>
    private const string AddMorphae
      = @"<AML><Item type='ItemType' id='{0}' action='edit' doGetItem='0'>
			<Relationships>
				<Item type='Morphae' action='add' id='{1}'>
					<related_id>{2}</related_id>
				</Item>
			</Relationships>
		</Item></AML>";

    /// <summary>
    /// Arguments: {0} is the ItemType id and {1} the related id. The Morphae row is matched by a
    /// where clause on related_id rather than by its own id.
    /// </summary>
    private const string DeleteMorphae
      = @"<AML><Item type='ItemType' id='{0}' action='edit' doGetItem='0'>
			<Relationships>
				<Item type='Morphae' action='delete' where=""related_id='{1}'"" />
			</Relationships>
		</Item></AML>";

    /// <summary>
    /// Deletes the old Morphae row and adds the new one in a single edit. Arguments: {0} ItemType
    /// id, {1} old related id, {2} new Morphae id, {3} new related id.
    /// </summary>
    private const string EditMorphae
      = @"<AML><Item type='ItemType' id='{0}' action='edit' doGetItem='0'>
			<Relationships>
				<Item type='Morphae' action='delete' where=""related_id='{1}'"" />
				<Item type='Morphae' action='add' id='{2}'>
					<related_id>{3}</related_id>
				</Item>
			</Relationships>
		</Item></AML>";

    private const string GetDependencies
      = "SELECT [ID] FROM [COMMANDBARSECTIONDEPENDENCY] WHERE [ID] != @id AND [RELATED_ID] ";

    private const string GetRelatedId
      = "SELECT [RELATED_ID] FROM [COMMANDBARSECTIONDEPENDENCY] WHERE [ID] = @id";

    private const string GetDependenciesUnknownRelated
      = "SELECT [ID] FROM [COMMANDBARSECTIONDEPENDENCY] WHERE [ID] != @id AND [RELATED_ID] in (SELECT [RELATED_ID] FROM [COMMANDBARSECTIONDEPENDENCY] WHERE [ID] = @id)";

    private const string GetDependenciesWithRelated
      = "SELECT [ID] FROM [COMMANDBARSECTIONDEPENDENCY] WHERE [ID] != @id AND [RELATED_ID] = @relatedId";

    private readonly IApplyAml _applyAml;
    private readonly ICacheItemType _cacheItemType;
    private readonly IDatabase _database;
    private readonly IGuidModule _guidModule;
    private readonly IActionProcessor _actionProcessor;

    public CuiDependenciesSynchronizationMainHandler(
      IApplyAml applyAml,
      ICacheItemType cacheItemType,
      IDatabase database,
      IGuidModule guidModule,
      IActionProcessor actionProcessor)
    {
      _applyAml = applyAml;
      _cacheItemType = cacheItemType;
      _database = database;
      _guidModule = guidModule;
      _actionProcessor = actionProcessor;
    }

    public void Invoke(CuiDependenciesSynchronizationMain action)
    {
      var e = action.InDom.DocumentElement;
      if (e == null) { return; }

      var act = e.GetAttribute("action");

      string relatedId;

      var itemType = _cacheItemType.GetItemType(CriteriaType.Name, "CuiDependency");

      var parameters = new InnovatorDBCommandParameterCollection();

      switch (act)
      {
        case "add":
          relatedId = Core.BaseXml.GetNodeElement(e, "related_id");

          // Skips empty related ids and ids already listed in MorphaeRelatedIds, so adding a
          // dependency never duplicates a Morphae row.
          if (!string.IsNullOrEmpty(relatedId)
              && !itemType.MorphaeRelatedIds.Contains(relatedId))
          {
            // The Morphae id is computed from the ItemType id and the related id.
            var generatedId = _guidModule.CalculateDeterministicId(
              new[] { itemType.Id, relatedId }, "");

            _actionProcessor.Process(new Abstractions.Internal.ApplyAmlExtension(AddMorphae, itemType.
              Id, generatedId, relatedId));
          }
          break;
        case "delete":
          var id = e.GetAttribute("id");
          parameters.Clear();
          parameters.Add("@id", InnovatorDataType.String, id);

          var dataSet = _database.InnDatabase.ExecuteSelectCommand(GetDependenciesUnknownRelated, parameters);



          // Eof means no other dependency shares this row's related item, so only then is its
          // Morphae row removed. Otherwise another row still needs it.
          if (dataSet.Eof)
          {
            parameters.Clear();
            parameters.Add("@id", InnovatorDataType.String, id);
            // Reads the related id stored for @id so the Morphae row can be matched by related_id.
            relatedId = _database.InnDatabase
              .ExecuteSelectCommand(GetRelatedId, parameters)["RELATED_ID"]
              .ToString();
            _actionProcessor.Process(new Abstractions.Internal.ApplyAmlExtension(DeleteMorphae, itemType.Id, relatedId));
          }
          break;
        case "update":
        case "edit":
          id = e.GetAttribute("id");
          parameters.Clear();
          parameters.Add("@id", InnovatorDataType.String, id);

          // The stored related id is the old value; the incoming related_id element holds the new
          // one.
          relatedId = _database.InnDatabase
            .ExecuteSelectCommand(GetRelatedId, parameters)["RELATED_ID"]
            .ToString();
          var newRelatedId = Core.BaseXml.GetNodeElement(e, "related_id");

          // The ids are compared ignoring case; when they match, nothing changes.
          if (string.Compare(relatedId, newRelatedId, System.StringComparison.OrdinalIgnoreCase) != 0)
          {
            parameters.Clear();
            parameters.Add("@id", InnovatorDataType.String, id);
            parameters.Add("@relatedId", InnovatorDataType.String, relatedId);

            var dataSet2 = _database.InnDatabase.ExecuteSelectCommand(GetDependenciesWithRelated
              , parameters);

            // Other rows still use the old related item, so its Morphae row stays and only the new
            // one is added, if it is missing.
            if (!dataSet2.Eof)
            {
              if (!itemType.MorphaeRelatedIds.Contains(newRelatedId))
              {
                var generatedId = _guidModule.CalculateDeterministicId(
                  new[] { itemType.Id, newRelatedId }, "");

                _actionProcessor.Process(new Abstractions.Internal.ApplyAmlExtension(AddMorphae,
                  itemType.Id, generatedId, newRelatedId));
              }
            }
            else
            {
              // No other row uses the old related item. If the new one is already a Morphae, only
              // the old row is deleted; otherwise EditMorphae swaps them in one call.
              if (itemType.MorphaeRelatedIds.Contains(newRelatedId))
              {
                _actionProcessor.Process(new Abstractions.Internal.ApplyAmlExtension(DeleteMorphae, itemType.
                  Id, relatedId));
              }
              else
              {
                var generatedId = _guidModule.CalculateDeterministicId(
                  new[] { itemType.Id, newRelatedId }, "");

                _actionProcessor.Process(new Abstractions.Internal.ApplyAmlExtension(EditMorphae,
                  itemType.Id, relatedId,
                  generatedId, newRelatedId));
              }
            }
          }

          break;
      }
    }
  }
}
