/*
 * Formats an ApplyAmlExtension's AML template with its arguments, parses the result into a new XML
 * document, and applies it through IApplyAml together with an empty second document.
 */
using System.Globalization;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Client.SoapActions
{
  internal sealed class ApplyAmlExtensionHandler : IActionHandler<Abstractions.Internal.ApplyAmlExtension>
  {
    private readonly IApplyAml _applyAml;

    public ApplyAmlExtensionHandler(IApplyAml applyAml)
    {
      _applyAml = applyAml;
    }

    public void Invoke(Abstractions.Internal.ApplyAmlExtension action)
    {
      XmlDocument addItem = Core.BaseXml.CreateNewXMLDocument();
      // Invariant culture keeps the formatted Args independent of the server locale. LoadXml
      // throws if the filled-in template is not well-formed XML.
      addItem.LoadXml(string.Format(CultureInfo.InvariantCulture,
        action.Template, action.Args));

      _applyAml.Apply(addItem, Core.BaseXml.CreateNewXMLDocument());
    }
  }
}
