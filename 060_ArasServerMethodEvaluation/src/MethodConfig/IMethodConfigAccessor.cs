/*
 * Reads method configuration XML: support and template nodes by name, and the reference nodes.
 */
using System.Xml;

namespace Aras.Server.MethodEvaluation.MethodConfig
{
  internal interface IMethodConfigAccessor
  {
    XmlElement GetSupportNode(string name);
    XmlElement GetTemplateNode(string name);
    XmlNodeList GetReferences();
  }
}
