/*
 * Classifies a reference string by testing three patterns in a fixed order. If none of them
 * matches, it falls back to a property reference.
 */
using Aras.Mediator;
using System.Text.RegularExpressions;

namespace Aras.Server.Lorrelin.LorrelinManager.ItemsByReference
{
  internal sealed class DefineReferenceTypeHandler : IActionHandler<DefineReferenceType, ReferenceType>
  {
    public ReferenceType Invoke(DefineReferenceType action)
    {
      var reference = action.Reference;
      // Matches only the whole word "this" in any letter case, such as "This" or "THIS", with
      // nothing around it.
      var thisRefRegex = new Regex("^(?i)this(?-i)$");
      if (thisRefRegex.IsMatch(reference))
      {
        return ReferenceType.ThisReference;
      }

      var amlRefRegex = new Regex("^\\s*<Item");
      if (amlRefRegex.IsMatch(reference))
      {
        return ReferenceType.AmlReference;
      }

      // This test runs after the AML test, so an AML string containing parentheses is still
      // classed as AML. Otherwise an opening and later closing parenthesis on one line, as in
      // "a(b)", gives a relationships reference.
      var relRefRegex = new Regex(@"\(.*\)");
      if (relRefRegex.IsMatch(reference))
      {
        return ReferenceType.RelationshipsReference;
      }

      return ReferenceType.PropertyReferene;
    }
  }
}
