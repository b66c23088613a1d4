using Aras.Server.Core;
using System.Xml;

namespace Aras.Server.Services.Metadata
{
    /// <summary>
    /// Gives client-side method definitions to the client as XML.
    /// </summary>
    internal interface IClientMethodsService
    {
        /// <summary>
        /// Returns all client methods, whereas GetClientMethod returns the code of one method by
        /// id.
        /// </summary>
        XmlDocument GetClientMethods();

        /// <summary>
        /// Method for retrieving method client code regarding to method’s id
        /// </summary>
        /// <param name="methodId">Method’s id</param>
        XmlDocument GetClientMethod(string methodId);
    }
}
