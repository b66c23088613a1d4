/*
 * Builds an AML "add User" item for an API key. The login is a fresh random GUID, the password
 * comes from the injected generator, the key name becomes the first name and the web service name
 * the last name. The string is parsed and its root element is returned.
 */
using System;
using System.Security;
using System.Xml;

namespace Aras.Server.ConfigurableWebServices
{
    internal class ApiKeyUserAmlCreator : IApiKeyUserAmlCreator
    {
        private readonly IUserPasswordGenerator _passwordGenerator;

        public ApiKeyUserAmlCreator(IUserPasswordGenerator passwordGenerator)
        {
            _passwordGenerator = passwordGenerator;
        }

        public XmlElement Create(string webServiceName, string apiKeyName)
        {
            // The "N" format gives 32 hex digits without hyphens.
            var login = Guid.NewGuid().ToString("N");
            var password = _passwordGenerator.Generate();
            var userAmlString = GetUserAml(webServiceName, apiKeyName, login, password);

            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(userAmlString);
            return xmlDoc.DocumentElement;
        }

        /// <summary>
        /// The two names pass through SecurityElement.Escape, so characters such as &amp; and &lt;
        /// become entities before parsing; the hex-only login is inserted as it is.
        /// </summary>
        private static string GetUserAml(string webServiceName, string apiKeyName, string login, string password) =>
            $"<Item type='User' action='add' doGetItem='0'>\r\n" +
            $"\t<login_name>{login}</login_name>\r\n" +
            $"\t<first_name>{SecurityElement.Escape(apiKeyName)}</first_name>\r\n" +
            $"\t<last_name>{SecurityElement.Escape(webServiceName)}</last_name>\r\n" +
            $"\t<logon_enabled>1</logon_enabled>\r\n" +
            $"\t<password>{password}</password>\r\n" +
            $"</Item>";
    }
}
