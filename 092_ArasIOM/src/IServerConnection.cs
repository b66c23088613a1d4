using System.Xml;

namespace Aras.IOM
{
    /// <summary>
    /// A connection that sends one SOAP action with its AML to the server and loads the reply,
    /// a fault included, into outDom.
    /// </summary>
    public interface IServerConnection
    {
        void CallAction(string actionName, XmlDocument inDom, XmlDocument outDom);

        string getUserID();

        string GetDatabaseName();

        string getFileUrl(string fileId, UrlType type, VaultUrlType vaultUrlType);
    }
}
