/*
 * Wraps each entry in single quotes and joins them with ", ", so ["a","b"] becomes "'a', 'b'", and
 * an empty list gives an empty string.
 */
using System.Collections.Generic;
using System.Globalization;
using Aras.Mediator;

namespace Aras.Server.Lorrelin.LorrelinManager.ForumsForUser
{
  internal sealed class GetStringForRequestHandler : IActionHandler<GetStringForRequest, string>
  {
    public string Invoke( GetStringForRequest action )
    {
      List<string> stringList = action.List;
      if (stringList.Count <= 0)
        return string.Empty;
      // Entries are overwritten in the list held by the action, not in a copy made here.
      for (int index = 0; index < stringList.Count; ++index)
        stringList[index] = string.Format(CultureInfo.InvariantCulture, "'{0}'", (object) stringList[index]);
      return string.Join(", ", (IEnumerable<string>) stringList);
    }
  }
}
