/*
 * Formats one lifecycle transition as an XML string, with its id, its from and to states and its
 * role, each as a keyed name and an id. Invariant culture keeps the output the same in every
 * locale.
 */
using Aras.Mediator;
using System.Globalization;

namespace Aras.Server.Lifecycle.ItemPromotion.Transition
{
  using Aras.Server.Core;

  internal sealed class GetPreAndPostMethodsTransitionTemplateHandler : IActionHandler<GetPreAndPostMethodsTransitionTemplate,string>
  {
    #region local resources

    /// <summary>
    /// The placeholders are filled in order: 0 is the transition id, 1 and 2 the from state's keyed
    /// name and id, 3 and 4 the to state's, and 5 and 6 the role's. The values are inserted as
    /// plain text without XML escaping.
    /// </summary>
    private const string MTransTemp =
      "<transition>\t<Item type='Life Cycle Transition' id='{0}'>" +
      "\t\t<from_state keyed_name='{1}' type='Life Cycle State'>{2}</from_state>" +
      "\t\t<to_state keyed_name='{3}' type='Life Cycle State'>{4}</to_state>" +
      "\t\t<role keyed_name='{5}' type='Identity'>{6}</role>" +
      "\t</Item></transition>";

    #endregion

    public string Invoke(GetPreAndPostMethodsTransitionTemplate action)
    {
      var transition = action.Transition;
      return string.Format(CultureInfo.InvariantCulture, MTransTemp,
        transition.Id,
        transition.FromState.KeyedName,
        transition.FromState.Id,
        transition.ToState.KeyedName,
        transition.ToState.Id,
        transition.Role.KeyedName,
        transition.Role.Id);
    }
  }
}
