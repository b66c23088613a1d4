using System.Linq;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation;

namespace Aras.Server.Workflow.Activities.Evaluation
{
  /// <summary>
  /// Reads the vote of an EvaluateActivity request: the Item's Activity, ActivityAssignment,
  /// Comments, DelegateTo and Complete elements, its Paths/Path (id attribute, name as text),
  /// Tasks/Task (id and completed attributes, comments as text) and Variables/Variable (id
  /// attribute, value as text). A vote without an Authentication element is marked as missing it.
  /// </summary>
  internal sealed class ParseItemDomHandler : IActionHandler<ParseItemDom, EvaluateActivityArgs>
  {
    public EvaluateActivityArgs Invoke(ParseItemDom action)
    {
      var item = action.ItemDom.SelectSingleNode("//Item") as XmlElement ?? action.ItemDom.DocumentElement;
      var complete = item.SelectSingleNode("Complete");
      return new EvaluateActivityArgs(
        Text(item, "Activity"),
        Text(item, "ActivityAssignment"),
        Text(item, "Comments"),
        Text(item, "DelegateTo"),
        item.SelectSingleNode("Authentication") == null,
        new CompleteTagArgs(complete != null, complete?.InnerText),
        Elements(item, "Paths/Path").Select(p => new PathArg(p.GetAttribute("id"), p.InnerText)).ToArray(),
        Elements(item, "Tasks/Task").Select(t => new TaskArg(t.GetAttribute("id"), t.GetAttribute("completed"), t.InnerText)).ToArray(),
        Elements(item, "Variables/Variable").Select(v => new VariableArg(v.GetAttribute("id"), v.InnerText)).ToArray());
    }

    private static string Text(XmlElement item, string name) => item.SelectSingleNode(name)?.InnerText;

    private static XmlElement[] Elements(XmlElement item, string path) => item.SelectNodes(path).OfType<XmlElement>().ToArray();
  }
}
