/*
 * Declares creating an AML element for a web service's API key user.
 */
using System;
using System.Security;
using System.Xml;

namespace Aras.Server.ConfigurableWebServices;

internal interface IApiKeyUserAmlCreator
{
    XmlElement Create(string webServiceName, string apiKeyName);
}
