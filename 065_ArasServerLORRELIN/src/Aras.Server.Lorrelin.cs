/*
 * Resolves item tooltips, reports whether LORRELIN is enabled for an item, and supports finding a
 * discussion's default visibility identity. The two IInternalMethod classes only wrap their
 * request and response XmlDocuments in an action and pass it to the action processor, which
 * dispatches it to the matching handler. Handlers ask that same processor for smaller sub-actions:
 * property lookups, config id resolution, license consumption and SQL text. The tooltip and
 * enablement handlers consume a license before they read the request. The visibility handlers
 * choose SQL by whether a classification is present, run it with bound parameters, and reduce the
 * resulting data set to one identity id string.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Lorrelin;

namespace Aras.Server.LORRELIN
{
  /// <summary>
  /// Resolves the tooltip template and writes it into the Result node of a freshly rebuilt SOAP
  /// response in the action's OutDom.
  /// </summary>
  internal sealed class GetTooltipFromTooltipTemplateHandler : IActionHandler<GetTooltipFromTooltipTemplateAction>
  {
    private readonly IErrorLookup _errorLookup;
    private readonly IActionProcessor _actionProcessor;

    public GetTooltipFromTooltipTemplateHandler(IErrorLookup errorLookup, IActionProcessor actionProcessor)
    {
      _errorLookup = errorLookup;
      _actionProcessor = actionProcessor;
    }

    public void Invoke(GetTooltipFromTooltipTemplateAction action)
    {
      XmlDocument inDom = action.InDom;
      XmlDocument outDom = action.OutDom;
      // The license is consumed before the request item is read, so a licensing failure stops the
      // request before any lookup runs.
      _actionProcessor.Process(new Lorrelin.LorrelinManager.EnsureConsumeLicense());
      var item = Soap.GetNotNullRequestItem(inDom, _errorLookup);
      var containerId = item.GetItemProperty("tooltip_container_id");
      var containerName = item.GetItemProperty("tooltip_container_name");
      var propertyName = item.GetItemProperty("tooltip_property_name");
      // The helper returns an empty string when any of the three values is empty or the lookup
      // fails, so tooltipTemplate can be empty from here on.
      var tooltipTemplate = _actionProcessor.Process(new GetItemPropertyHelper(containerName, containerId, propertyName));
      var requiredItems = item.GetItemProperty("required_items");
      if(!String.IsNullOrEmpty(requiredItems))
      {
        var itemTypeName = item.GetItemProperty("item_type_name");
        if(String.IsNullOrEmpty(itemTypeName))
        {
          var itemTypeId = item.GetItemProperty("item_type_id");
          if (!String.IsNullOrEmpty(itemTypeId))
          {
            // The item type name is looked up by id only when no name was sent; if both are empty,
            // itemTypeName stays empty.
            itemTypeName = _actionProcessor.Process(new GetItemPropertyHelper("ItemType", itemTypeId, "name"));
          }
        }

        // The comma-separated "property:Type" pairs become a map; for example
        // "File:File,owner:Identity" yields File→File and owner→Identity. A property named twice
        // makes ToDictionary throw ArgumentException.
        var propertiesToTypesMap = requiredItems?.Split(',').Select(item => item.Split(':')).
                                                    ToDictionary(splitItem => splitItem[0],
                                                                    splitItem => splitItem[1]);

        // With no stored template but a non-empty File entry, the file name template is used as a
        // fallback.
        if(String.IsNullOrEmpty(tooltipTemplate) && propertiesToTypesMap.ContainsKey("File") && !String.IsNullOrEmpty(propertiesToTypesMap["File"]))
        {
          tooltipTemplate = "${File:filename}";
        }

        if(!String.IsNullOrEmpty(tooltipTemplate))
        {
          // Template expansion runs only inside the required_items branch; without required_items
          // the raw stored template is returned unexpanded.
          tooltipTemplate = _actionProcessor.Process(new Lorrelin.LorrelinManager.TooltipTemplate.GetTooltipTemplate(tooltipTemplate, propertiesToTypesMap, itemTypeName));
        }
      }
      // Any prior content of outDom is cleared first, so the response holds only the rebuilt
      // envelope and its Result.
      outDom.RemoveAll();
      Soap.MakeBordersImplementation(outDom);
      if (outDom.DocumentElement != null)
      {
        // Envelope and Body are matched in the SOAP 1.1 namespace or in no namespace, while Result
        // itself must be unqualified.
        var resultNode = outDom.DocumentElement.SelectSingleNode("/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/Result");
        resultNode.InnerText = tooltipTemplate;
      }
    }
  }

  /// <summary>
  /// Reads one property of one item through a "get" request that selects only that property.
  /// </summary>
  internal sealed class GetItemPropertyHelperHandler : IActionHandler<GetItemPropertyHelper, string>
  {
    private readonly IApplyItem _applyItem;
    private readonly IErrorLookup _errorLookup;

    public GetItemPropertyHelperHandler(IApplyItem applyItem, IErrorLookup errorLookup)
    {
      _applyItem = applyItem;
      _errorLookup = errorLookup;
    }

    public string Invoke(GetItemPropertyHelper action)
    {
      var type = action.Type;
      var id = action.Id;
      var select = action.Select;
      // If any of type, id or property name is empty, no request is sent and an empty string is
      // returned.
      if(!String.IsNullOrEmpty(type) && !String.IsNullOrEmpty(id) && !String.IsNullOrEmpty(select))
      {
        var inDom = BaseXml.CreateNewXMLDocument();
        var outDom = BaseXml.CreateNewXMLDocument();
        var requestItem = inDom.CreateElement("Item");
        requestItem.SetAttribute("type", type);
        requestItem.SetAttribute("action", "get");
        requestItem.SetAttribute("id", id);
        requestItem.SetAttribute("select", select);
        inDom.AppendChild(requestItem);
        
        try
        {
          _applyItem.ApplyItem(inDom, outDom);
          // A faulted response drops through to the final empty-string return, so callers cannot
          // tell a fault from an empty value.
          if (!Soap.HasAnyFault(outDom))
          {
            return Soap.GetNotNullResponseItem(outDom, _errorLookup).GetItemProperty(select);
          }
        }
        catch(ItemTypeNotFoundException)
        {
          // An unknown item type yields an empty string; any other exception from ApplyItem
          // propagates to the caller.
          return String.Empty;
        }
      }
      return String.Empty;
    }
  }

  internal class IsLORRELINEnabledForItem : IInternalMethod
  {
    private readonly IActionProcessor _actionProcessor;

    public IsLORRELINEnabledForItem(IActionProcessor actionProcessor)
    {
      _actionProcessor = actionProcessor;
    }

    /// <summary>
    /// Entry point that forwards the DOMs unchanged to IsLORRELINEnabledForItemHandler through the
    /// action processor.
    /// </summary>
    void IInternalMethod.Main(XmlDocument inDom, XmlDocument outDom, object eventData)
    {
      _actionProcessor.Process(new IsLORRELINEnabledForItemAction(inDom, outDom));
    }
  }

  internal sealed class IsLORRELINEnabledForItemHandler : IActionHandler<IsLORRELINEnabledForItemAction>
  {
    private readonly IErrorLookup _errorLookup;
    private readonly IActionProcessor _actionProcessor;

    public IsLORRELINEnabledForItemHandler(IErrorLookup errorLookup, IActionProcessor actionProcessor)
    {
      _errorLookup = errorLookup;
      _actionProcessor = actionProcessor;
    }

    /// <summary>
    /// Answers "true" or "false" for the request item, after resolving its config id if the request
    /// did not carry one.
    /// </summary>
    public void Invoke(IsLORRELINEnabledForItemAction action)
    {
      var inDom = action.InDom;
      var outDom = action.OutDom;
      _actionProcessor.Process(new Lorrelin.LorrelinManager.EnsureConsumeLicense());
      XmlElement element = Soap.GetNotNullRequestItem(inDom, _errorLookup);
      var type = element.GetAttribute("type");

      var typeId = element.GetAttribute("typeId");

      // A config_id property on the request wins; the id attribute is used only to look one up.
      string id = element.GetItemProperty("config_id");
      if(String.IsNullOrEmpty(id))
      {
        var sourceId = element.GetAttribute("id");
        // Having neither config_id nor an id attribute is an error, because there is no way to
        // identify the item.
        if (String.IsNullOrEmpty(sourceId))
          throw new InnovatorServerException(_errorLookup.Lookup("LORRELIN_IdNotSpecifiedInItem"));
        // This may return null when the item is not found, and that null is then passed on as the
        // id.
        id = _actionProcessor.Process(new GetItemConfigId(type, sourceId));
      }

      var isEnabled = _actionProcessor.Process(new Lorrelin.LorrelinManager.IsLORRELINEnabled(type, typeId, id, null));
      // The Boolean is written in lower case with the invariant culture, so the result is always
      // exactly "true" or "false".
      Soap.SetResult(outDom, isEnabled.ToString().ToLower(CultureInfo.InvariantCulture));
    }
  }

  internal sealed class GetItemConfigIdHandler : IActionHandler<GetItemConfigId, string>
  {
    private readonly IGetItem _getItem;
    private readonly IErrorLookup _errorLookup;

    public GetItemConfigIdHandler(IGetItem getItem, IErrorLookup errorLookup)
    {
      _getItem = getItem;
      _errorLookup = errorLookup;
    }

    /// <summary>
    /// Fetches an item by type and id, selecting only config_id, and returns that property.
    /// </summary>
    public string Invoke(GetItemConfigId action)
    {
      string itemTypeName = action.Type;
      string sourceId = action.Id;
      var outDom = BaseXml.CreateNewXMLDocument();
      var inDom = BaseXml.CreateNewXMLDocument();

      var requestItem = inDom.CreateElement("Item");
      requestItem.SetAttribute("type", itemTypeName);
      requestItem.SetAttribute("action", "get");
      requestItem.SetAttribute("id", sourceId);
      requestItem.SetAttribute("select", "config_id");
      requestItem.SetAttribute("serverEvents", "0");
      inDom.AppendChild(requestItem);
      _getItem.GetItem(inDom, outDom);

      // A fault of any kind ends the lookup. A non-zero fault is reported as an error, while the
      // remaining fault case is treated as "item not found" and yields null, which then reaches
      // IsLORRELINEnabled as the id.
      if (Soap.HasAnyFault(outDom))
      {
        if (Soap.HasNonZeroFault(outDom))
          throw new InnovatorServerException(string.Format(CultureInfo.InvariantCulture, _errorLookup.Lookup("LORRELIN_FailedCheckIfLORRELINEnabled"), Soap.GetFaultString(outDom)));

        return null; //item was not found
      }

      XmlNode item = Soap.GetNotNullResponseItem(outDom, _errorLookup);
      return item.GetItemProperty("config_id");
    }
  }

  internal sealed class GetDataFromDbHandler : IActionHandler<GetDataFromDb, InnovatorDataSet>
  {
    private readonly IErrorLookup _errorLookup;
    private readonly IDatabase _database;
    private readonly IActionProcessor _actionProcessor;

    public GetDataFromDbHandler(IErrorLookup errorLookup, IDatabase database, IActionProcessor actionProcessor)
    {
      _errorLookup = errorLookup;
      _database = database;
      _actionProcessor = actionProcessor;
    }

    /// <summary>
    /// Builds and runs the visibility query from the request's config_id, classification and
    /// item_type_id.
    /// </summary>
    public InnovatorDataSet Invoke(GetDataFromDb action)
    {
      var item = Soap.GetNotNullRequestItem(action.InDom, _errorLookup);
      var id = item.GetItemProperty("config_id");
      var classPath = item.GetItemProperty("classification");
      var discussionTemplateId = item.GetItemProperty("item_type_id");
      // An empty or missing classification selects the "CLASS_PATH is null" form of the query.
      var sqlQuery = _actionProcessor.Process(new GetSqlQuery(String.IsNullOrEmpty(classPath)));
      var database = _database.InnDatabase;
      // All three parameters are always bound, including @classPath when the query text does not
      // use it; item_type_id is bound as @sourceId.
      var parameters = new InnovatorDBCommandParameterCollection
      {

        {
          "@itemConfigId",
          InnovatorDataType.String,
          id
        },
        {

          "@sourceId",
          InnovatorDataType.String,
          discussionTemplateId
        },
        {
          "@classPath",
          InnovatorDataType.String,
          classPath
        }
      };

      return database.ExecuteSelectCommand(sqlQuery, parameters);
    }
  }

  internal sealed class GetSqlQueryHandler : IActionHandler<GetSqlQuery, string>
  {
    /// <summary>
    /// Returns the default visibility identity and its classification from the discussion
    /// definition for the item config id, combined by UNION ALL with the matching discussion
    /// template rows. Because UNION ALL is used, both sources can contribute rows.
    /// </summary>
    public string Invoke(GetSqlQuery action)
    {
      var classPathIsNull = action.ClassificationIsNull;
      // Only the final CLASS_PATH clause varies; the values are always passed as parameters rather
      // than placed in the SQL text.
      return @"SELECT dd.[DEFAULT_VISIBILITY_IDENTITY], ident.CLASSIFICATION
FROM [DISCUSSIONDEFINITION] dd
LEFT JOIN [IDENTITY] ident on dd.DEFAULT_VISIBILITY_IDENTITY = ident.ID 
WHERE dd.ITEM_CONFIG_ID = @itemConfigId 

UNION ALL

SELECT dt.[DEFAULT_VISIBILITY_IDENTITY], id.CLASSIFICATION
FROM [DISCUSSIONTEMPLATE] dt
LEFT JOIN [IDENTITY] id on dt.DEFAULT_VISIBILITY_IDENTITY = id.ID 
WHERE dt.SOURCE_ID = @sourceId and
" + (classPathIsNull ? "dt.[CLASS_PATH] is null" : "dt.[CLASS_PATH] = @classPath");
    }
  }

  internal sealed class ReadDataHandler : IActionHandler<ReadData, string>
  {
    /// <summary>
    /// Reduces the data set to a visibility identity id, or to an empty string when there are no
    /// rows or when the value is null.
    /// </summary>
    public string Invoke(ReadData action)
    {
      var dataSet = action.DataSet;
      string visibilityIdentityId = String.Empty;
      if (dataSet.RowsNumber != 0)
      {
        visibilityIdentityId = dataSet.GetValue<string>("DEFAULT_VISIBILITY_IDENTITY") ?? String.Empty;
        var classification = dataSet.GetValue<string>("CLASSIFICATION") ?? String.Empty;
        // An identity classified as "Team" or "System" is not returned; the comparison is
        // case-sensitive, so "team" would still pass through.
        if (classification == "Team" || classification == "System")
        {
          visibilityIdentityId = String.Empty;
        }
      }
      return visibilityIdentityId;
    }
  }

  internal class GetDefaultVisibilityIdentity : IInternalMethod
  {
    private readonly IActionProcessor _actionProcessor;

    public GetDefaultVisibilityIdentity(IActionProcessor actionProcessor)
    {
      _actionProcessor = actionProcessor;
    }

    /// <summary>
    /// Forwards the DOMs unchanged to whichever handler the action processor registers for
    /// GetDefaultVisibilityIdentityAction.
    /// </summary>
    void IInternalMethod.Main(XmlDocument inDom, XmlDocument outDom, object eventData)
    {
      _actionProcessor.Process(new GetDefaultVisibilityIdentityAction(inDom, outDom));
    }
  }
}
