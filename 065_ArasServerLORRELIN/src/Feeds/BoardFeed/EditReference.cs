using System.Security;
using System.Text.RegularExpressions;
using System.Xml;
using Aras.Mediator;

namespace Aras.Server.Lorrelin.Feeds.BoardFeed;

/// <summary>
/// An action for searching and replacing references in a string.
/// </summary>
/// <param name="Item">The item node.</param>
/// <param name="Reference">The string that will be searched and replaced.</param>
/// <param name="Prop">The string that will be replaced.</param>
/// <param name="Match">The regular expression pattern that finds the attribute name.</param>
internal sealed record EditReference(
	XmlNode Item,
	string Reference,
	string Prop,
	string Match) : IAction<string>;

/// <summary>
/// Handler responsible for searching and replacing references in a string.
/// </summary>
internal sealed class EditReferenceHandler : IActionHandler<EditReference, string>
{
	/// <inheritdoc/>
	public string Invoke(EditReference action)
	{
		var Item = action.Item;
		var reference = action.Reference;
		var Prop = action.Prop;
		var Match = action.Match;

		// The pattern picks the attribute name out of Prop.
		var m = Regex.Match(Prop, Match);
		// GetAttribute returns an empty string for a missing attribute, so the placeholder is
		// removed rather than kept. The cast throws if Item is not an element. The value is
		// escaped, since the reference is AML that is loaded and applied.
		var edit = SecurityElement.Escape(((XmlElement)Item).GetAttribute(m.Value) ?? string.Empty);
		// Every occurrence of Prop in the reference is replaced, not only the first.
		reference = reference.Replace(Prop, edit);

		return reference;
	}
}
