/*
 * Builds the drawing tree for a form's fields. Each field item is paired with its property from
 * the item type, given a sort order, and placed in the list for the container it names. Containers
 * that are not group-box fields are merged into the top-level list, group boxes receive their
 * ordered children, and every list is sorted by sort order and then by input position. GetFields
 * returns the top-level list, in which group boxes carry their children in Fields; one
 * FieldToDrawCommonInfo is shared by all entries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Models.AML.Enums;
using Models.AML.ItemTypes;
using Models.AML.ItemTypes.Custom;

namespace Models.Helpers
{
  public class FieldsToDraw
  {
    /// <summary>
    /// The empty-string key holds top-level fields, including fields with no container.
    /// </summary>
    private const string NOCONTAINER = "";
    /// <summary>
    /// Keyed by field name; container names in _containers are matched against these keys to find
    /// the owning group box.
    /// </summary>
    private readonly Dictionary<string, FieldToDraw> _fields = new Dictionary<string, FieldToDraw>();
    private readonly Dictionary<string, List<FieldToDraw>> _containers = new Dictionary<string, List<FieldToDraw>>();

    public FieldsToDraw(IEnumerable<Item> fieldNds, ItemType itemTypeNd, string mode, FieldToDrawCommonInfo commonInfo)
    {
      if (fieldNds == null)
      {
        throw new ArgumentNullException(nameof(fieldNds));
      }

      if (itemTypeNd == null)
      {
        throw new ArgumentNullException(nameof(itemTypeNd));
      }

      _containers[NOCONTAINER] = new List<FieldToDraw>();
      // Reuses the sequence as a list when it already is one, so it is enumerated only once.
      var fieldNodList = fieldNds as IList<Item> ?? fieldNds.ToList();
      // The input position is counted even for skipped duplicates, and it breaks ties in the final
      // sort.
      var index = -1;
      foreach (Item currentFieldNd in fieldNodList)
      {
        ++index;
        // Every item must be a Field; any other item fails this cast with InvalidCastException.
        var fieldNd = (Field)currentFieldNd;
        Property propertyNd = null;
        if (!fieldNd.PropertyTypeId.IsNull)
        {
          // Takes the first Property relationship of the item type whose id equals the field's
          // property type id; if none matches, the property stays null.
          propertyNd = itemTypeNd.Relationships.Items.FirstOrDefault(item =>
              item.Type == ItemNodeType.Property && item.Id == fieldNd.PropertyTypeId.Value) as Property;
        }

        var name = fieldNd.Name;
        var fieldType = fieldNd.FieldType;
        // Fields without a SortOrder default to 10. Non-numeric text makes int.Parse throw
        // FormatException, which aborts the whole build.
        int order = 10;
        if (!string.IsNullOrEmpty(fieldNd.SortOrder))
        {
          order = int.Parse(fieldNd.SortOrder, CultureInfo.InvariantCulture);
        }

        var container = string.IsNullOrEmpty(fieldNd.Container.Value) ? string.Empty : fieldNd.Container.Value;

        // Only the first field with a given name is kept; later duplicates are skipped after their
        // index has been counted.
        if (_fields.ContainsKey(name))
        {
          continue;
        }

        // A field that names itself as its container would be its own child, so it is moved to the
        // top level.
        if (container == name)
        {
          container = NOCONTAINER;
        }

        if (!_containers.ContainsKey(container))
        {
          _containers[container] = new List<FieldToDraw>();
        }

        // A field without a property gets an empty placeholder marked IsNull, so drawing code
        // always receives a non-null PropertyNode. A property that is found has IsNull cleared on
        // the item type's own object.
        if (propertyNd == null)
        {
          propertyNd = new Property { IsNull = true };
        }
        else
        {
          propertyNd.IsNull = false;
        }

        var fielToDraw = new FieldToDraw(fieldType, order, index, fieldNd, itemTypeNd, propertyNd, mode, commonInfo);
        _fields.Add(name, fielToDraw);
        _containers[container].Add(fielToDraw);
      }

      // Selects containers to flatten: a non-empty key that names no field, or names a field that
      // is not a GroupBox. Their fields move to the top level, so only group-box containers stay
      // as nested lists. ToList takes a snapshot so _containers can be changed inside the loop.
      var containersWithGroupBox = _containers
                                    .Where(item => !string.IsNullOrEmpty(item.Key)
                                        && (!_fields.ContainsKey(item.Key) || _fields[item.Key].FieldType != FieldType.GroupBox))
                                    .ToList();

      foreach (var item in containersWithGroupBox)
      {
        var containedFields = _containers[item.Key];

        _containers[NOCONTAINER].AddRange(containedFields);
        _containers.Remove(item.Key);
      }

      foreach (var container in _containers)
      {
        if (container.Key == null)
        {
          continue;
        }
        if (_fields.ContainsKey(container.Key))
        {
          FieldToDraw fieldToDraw = _fields[container.Key];
          // The group box gets its own copy ordered by sort order only; OrderBy is stable, so
          // equal orders keep their input order.
          fieldToDraw.SetContainedFields(_containers[container.Key].OrderBy(field => field.FieldOrder).ToList());
        }
        // Sorts by sort order, then by input index. Example: A (order 20, index 0), B (10, 1) and
        // C (10, 2) end up as B, C, A.
        _containers[container.Key].Sort((a, b) => a.FieldOrder != b.FieldOrder ? a.FieldOrder - b.FieldOrder : a.FieldNativeIndex - b.FieldNativeIndex);
      }
    }

    public List<FieldToDraw> GetFields()
    {
      // The top-level entry is created in the constructor and never removed, so after construction
      // this always returns a list.
      return _containers.ContainsKey(NOCONTAINER) ? _containers[NOCONTAINER] : null;
    }
  }

  /// <summary>
  /// One instance is passed to every FieldToDraw, so any change to it is seen by all of them.
  /// </summary>
  public class FieldToDrawCommonInfo
  {
    public bool SkipComponents { get; set; }
    public List<Language> AllLanguages;
    public JSInfo JSInfo;
    public Dictionary<string, Property> ForeignInfo;
    public List<Item> ListInfo;
    public List<Item> FilterListInfo;
    public Dictionary<string, string> ResourceInfo;
    public string FormBodyBGColor { get; set; }
  }

  public class FieldToDraw
  {
    public FieldType FieldType;
    public int FieldOrder;   // Order in the FormInfo node, SortOrder
    public int FieldNativeIndex;    // Order in the FormInfo node (index of the node)
    public Field FieldNode;
    public ItemType ItemType;
    public Property PropertyNode;
    public string Mode;
    /// <summary>
    /// Set only for fields whose name is the key of a remaining container, that is, group boxes
    /// with at least one child; it is null otherwise.
    /// </summary>
    public List<FieldToDraw> Fields;
    public string GroupBoxOrientation;
    public FieldToDrawCommonInfo CommonInfo;

    public FieldToDraw(FieldType fieldType, int fieldOrder, int fieldNativeIndex, Field fieldNd,
                                         ItemType itemType, Property property, string mode,
                                         FieldToDrawCommonInfo commonInfo)
    {
      FieldType = fieldType;
      FieldOrder = fieldOrder;
      FieldNativeIndex = fieldNativeIndex;
      FieldNode = fieldNd;
      ItemType = itemType;
      PropertyNode = property;
      Mode = mode;
      CommonInfo = commonInfo;
    }

    public void SetContainedFields(List<FieldToDraw> fields)
    {
      Fields = fields;
    }
  }
}
