/*
 * Bundles a violation with its item model and a property bag in which suppression rules cache
 * parsed data across checks.
 */
namespace Aras.Server.ItemAnalysis.Suppressions
{
  internal class ViolationSuppressionContext
  {
    public Violation Violation { get; }
    
    public ItemModel Model { get; }

    public PropertyBag Bag { get; }

    public ViolationSuppressionContext(Violation violation, ItemModel model, PropertyBag bag)
    {
      Violation = violation;
      Model = model;
      Bag = bag;
    }
  }
}
