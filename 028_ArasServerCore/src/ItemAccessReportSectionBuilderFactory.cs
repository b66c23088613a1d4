/*
 * Picks which section builders make up an item's access report. The builders arrive through the
 * constructor, bound by parameter name in the container setup, and are stored once. Each call
 * returns a fresh list that refers to those same instances. The item's type info from the
 * item-type cache decides whether the report shows source access in effect or the active
 * permission and DAC sections.
 */
using Aras.Server.Core.Abstractions;
using Aras.IOM;

namespace Aras.Server.Core
{

  internal class ItemAccessReportSectionBuilderFactory : IItemAccessReportSectionBuilderFactory
  {
    private readonly ICacheItemType _cacheItemType;
    private readonly IItemAccessReportSectionBuilder _itemSectionBuilder;
    private readonly IItemAccessReportSectionBuilder _activePermissionSectionBuilder;
    private readonly IItemAccessReportSectionBuilder _activeMacPolicySectionBuilder;
    private readonly IItemAccessReportSectionBuilder _activeDacPermissionsSectionBuilder;
    private readonly IItemAccessReportSectionBuilder _itemMethodSectionBuilder;
    private readonly IItemAccessReportSectionBuilder _srcAccessInEffectSectionBuilder;

    public ItemAccessReportSectionBuilderFactory(
      ICacheItemType cacheItemType,
      IItemAccessReportSectionBuilder itemSectionBuilder,
      IItemAccessReportSectionBuilder activePermissionSectionBuilder,
      IItemAccessReportSectionBuilder activeMacPolicySectionBuilder,
      IItemAccessReportSectionBuilder activeDacPermissionsSectionBuilder,
      IItemAccessReportSectionBuilder itemMethodSectionBuilder,
      IItemAccessReportSectionBuilder srcAccessInEffectSectionBuilder)
    {
      _cacheItemType = cacheItemType;
      _itemSectionBuilder = itemSectionBuilder;
      _activePermissionSectionBuilder = activePermissionSectionBuilder;
      _activeMacPolicySectionBuilder = activeMacPolicySectionBuilder;
      _activeDacPermissionsSectionBuilder = activeDacPermissionsSectionBuilder;
      _itemMethodSectionBuilder = itemMethodSectionBuilder;
      _srcAccessInEffectSectionBuilder = srcAccessInEffectSectionBuilder;
    }

    public IEnumerable<IItemAccessReportSectionBuilder> GetItemAccessReportSectionBuildersByItem(Item item)
    {
      // The item, MAC policy and method sections are always present and come first; the list ends
      // with five entries on either branch.
      List<IItemAccessReportSectionBuilder> sectionBuilders = new List<IItemAccessReportSectionBuilder>(6)
      {
        _itemSectionBuilder,
        _activeMacPolicySectionBuilder,
        _itemMethodSectionBuilder
      };

      ItemTypeInfo itemTypeInfo = _cacheItemType.GetItemType(item.node);

      // Relationship types that use source access get the source section instead of the two
      // permission sections. For example, such a relationship item yields item, MAC, method and
      // source-access sections, in that order.
      if (itemTypeInfo.IsRelationshipAndUseSrcAccess)
      {
        sectionBuilders.Add(_srcAccessInEffectSectionBuilder);
      }
      else
      {
        sectionBuilders.Add(_activePermissionSectionBuilder);
        sectionBuilders.Add(_activeDacPermissionsSectionBuilder);
      }

      return sectionBuilders;
    }
  }
}
