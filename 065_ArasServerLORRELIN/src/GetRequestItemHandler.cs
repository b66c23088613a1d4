/*
 * Returns the request's Item element, found through Soap.GetNotNullRequestItem on either path.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.LORRELIN
{
    internal sealed class GetRequestItemHandler : IActionHandler<GetRequestItem, XmlElement>
    {
        private readonly IErrorLookup _errorLookup;
        
        public GetRequestItemHandler(IErrorLookup errorLookup)
        {
            _errorLookup = errorLookup;
        }

        public XmlElement Invoke(GetRequestItem action)
        {
            XmlDocument inDom = action.Document;
            
            // When the root is not Item, the found Item is copied into a fresh document where it
            // becomes the root. This lets absolute XPaths such as /Item/filter/Item resolve
            // against it.
            if (!string.Equals(inDom.DocumentElement.Name, "Item", System.StringComparison.Ordinal))
            {
                XmlDocument temp = BaseXml.CreateNewXMLDocument();
                BaseXml.ImportNode(Soap.GetNotNullRequestItem(inDom, _errorLookup), temp, temp);
                return Soap.GetNotNullRequestItem(temp, _errorLookup);
            }
            
            return Soap.GetNotNullRequestItem(inDom, _errorLookup);
        }
    }
}
