/*
 * Provides a server method entry point whose Main leaves both documents untouched.
 */
using System.Xml;
using Aras.Server.Core;

namespace Aras.Server.LORRELIN
{
  internal class SecureMessageMarkupOnBeforeGet:IInternalMethod
  {
    void IInternalMethod.Main(XmlDocument inDom, XmlDocument outDom, object eventData)
    {
    }
  }
}
