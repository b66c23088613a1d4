using System;
using System.Security;
using System.Text.RegularExpressions;
using System.Xml;
using Aras.IOM;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core
{
    /// <summary>The web client's address: the operating parameter innovator_client_url.</summary>
    internal class InnovatorClientUriProvider : IInnovatorClientUriProvider
    {
        private readonly IInnovatorServerConfig _serverConfig;

        public InnovatorClientUriProvider(IInnovatorServerConfig serverConfig)
        {
            _serverConfig = serverConfig;
        }

        public Uri GetInnovatorClientUri()
        {
            return new Uri((string)_serverConfig.GetOperatingParameter("innovator_client_url", null)
                ?? throw new InnovatorServerException("The operating parameter innovator_client_url is not set."));
        }
    }

    /// <summary>
    /// Fills a template's ${path} placeholders with the text the path (an XPath) selects in the
    /// context, such as ${Item/name}; a path that selects nothing gives empty text. With escape the
    /// values are escaped for XML and HTML.
    /// </summary>
    internal class Transformation : ITransformation
    {
        private static readonly Regex Placeholder = new Regex(@"\$\{([^}]+)\}", RegexOptions.CultureInvariant);

        public string Substitution(string template, bool escape, string contextType, XmlElement context)
        {
            return Placeholder.Replace(template, match =>
            {
                string value = context.SelectSingleNode(match.Groups[1].Value.Trim())?.InnerText ?? string.Empty;
                return escape ? SecurityElement.Escape(value) : value;
            });
        }
    }

    /// <summary>The file exchange helpers: the logged-on user's default vault.</summary>
    internal class FileExchangeUtils : IFileExchangeUtils
    {
        private readonly IGetItem _getItem;
        private readonly ILogonUserInfo _logonUserInfo;
        private readonly IServerConnection _serverConnection;

        public FileExchangeUtils(IGetItem getItem, ILogonUserInfo logonUserInfo, IServerConnection serverConnection)
        {
            _getItem = getItem;
            _logonUserInfo = logonUserInfo;
            _serverConnection = serverConnection;
        }

        /// <summary>The user's default_vault item; an error item when the user has none.</summary>
        public Item GetUserDefaultVaultUrl()
        {
            var request = new XmlDocument();
            request.LoadXml("<Item type='User' action='get' select='default_vault(*)'/>");
            request.DocumentElement.SetAttribute("id", _logonUserInfo.ArasUserId);
            Item user = IomFactory.CreateInnovator(_serverConnection).newItem();
            user.loadAML(_getItem.GetItem(request).OuterXml);
            return user.isError() ? user : user.getPropertyItem("default_vault");
        }
    }
}
