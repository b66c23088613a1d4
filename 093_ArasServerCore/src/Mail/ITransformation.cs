using System.Xml;

namespace Aras.Server.Core.Abstractions.Internal
{
	/// <summary>
	/// Fills a mail template (subject, bodies, query string) from item data.
	/// </summary>
	public interface ITransformation
	{
		/// <summary>The template with its placeholders replaced by values read from context.</summary>
		string Substitution(string template, bool escape, string contextType, XmlElement context);
	}
}
