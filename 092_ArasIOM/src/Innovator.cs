using System;
using System.Xml;

namespace Aras.IOM
{
    /// <summary>
    /// Makes items and sends AML over one server connection.
    /// </summary>
    public class Innovator
    {
        private readonly IServerConnection _connection;

        public Innovator(IServerConnection serverConnection)
        {
            _connection = serverConnection ?? throw new ArgumentNullException(nameof(serverConnection));
        }

        public IServerConnection getConnection()
        {
            return _connection;
        }

        /// <summary>
        /// A new Item with neither type nor action yet, which its setters fill in.
        /// </summary>
        public Item newItem()
        {
            return new Item(_connection, null, null);
        }

        public Item newItem(string itemTypeName)
        {
            return new Item(_connection, itemTypeName, null);
        }

        public Item newItem(string itemTypeName, string action)
        {
            return new Item(_connection, itemTypeName, action);
        }

        /// <summary>
        /// The request's first Item, as a part of the request document.
        /// </summary>
        public Item getItemInDom(XmlDocument dom)
        {
            var item = new Item(_connection, dom);
            return item.node != null || item.getItemCount() <= 0 ? item : item.getItemByIndex(0);
        }

        public Item applyAML(string aml)
        {
            var inDom = newXMLDocument();
            inDom.LoadXml(aml);
            return Item.Call(_connection, "ApplyAML", inDom);
        }

        /// <summary>
        /// Runs a server method by name; body is the inner AML of its Item.
        /// </summary>
        public Item applyMethod(string methodName, string body)
        {
            var inDom = newXMLDocument();
            inDom.LoadXml("<Item type=\"Method\" action=\"" + System.Security.SecurityElement.Escape(methodName) + "\">" + body + "</Item>");
            return Item.Call(_connection, "ApplyMethod", inDom);
        }

        public Item getItemById(string itemTypeName, string id)
        {
            var item = newItem(itemTypeName, "get");
            item.setID(id);
            var result = item.apply();
            return result.isError() ? null : result;
        }

        public Item newResult(string text)
        {
            var dom = newXMLDocument();
            dom.LoadXml(Item.MakeResult(text));
            return new Item(_connection, dom);
        }

        public XmlDocument newXMLDocument()
        {
            return new XmlDocument { XmlResolver = null };
        }

        public string getNewID()
        {
            return Guid.NewGuid().ToString("N").ToUpperInvariant();
        }

        public string getUserID()
        {
            return _connection.getUserID();
        }

        public string getFileUrl(string fileId, UrlType type, VaultUrlType vaultUrlType)
        {
            return _connection.getFileUrl(fileId, type, vaultUrlType);
        }

        /// <summary>
        /// The session's locale and time zone: those the login kept, else the server's ValidateUser reply.
        /// </summary>
        public I18NSessionContext getI18NSessionContext()
        {
            var context = (_connection as HttpServerConnection)?.I18NContext;
            if (context != null)
            {
                return context;
            }
            var inDom = newXMLDocument();
            inDom.LoadXml("<Item/>");
            var reply = Item.Call(_connection, "ValidateUser", inDom);
            if (reply.isError())
            {
                throw new InvalidOperationException(reply.getErrorString());
            }
            return new I18NSessionContext(reply.dom.SelectSingleNode(Item.XPathResult + "/i18nsessioncontext") as XmlElement);
        }

        /// <summary>
        /// Asks the server's licensing service (Licensing.asmx/ConsumeLicense beside its SOAP endpoint,
        /// the form field featureName) to consume a licence of the feature; its refusal is thrown as a fault.
        /// </summary>
        public string ConsumeLicense(string featureName)
        {
            var connection = (ServerConnectionBase)_connection;
            using var response = connection.Send(System.Net.Http.HttpMethod.Post, new Uri(connection.Url, "Licensing.asmx/ConsumeLicense"), null,
                () => new System.Net.Http.FormUrlEncodedContent(new[] { new System.Collections.Generic.KeyValuePair<string, string>("featureName", featureName) }), true);
            string reply = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            if (!response.IsSuccessStatusCode)
            {
                throw new System.ServiceModel.FaultException(reply);
            }
            var dom = newXMLDocument();
            dom.LoadXml(reply);
            return dom.DocumentElement.InnerText;
        }
    }
}
