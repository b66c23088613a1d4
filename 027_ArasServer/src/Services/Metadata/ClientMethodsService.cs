/*
 * Builds SOAP-wrapped XML responses that describe client methods read from a cache, either the
 * whole list or one method by id. Both public methods pass a callback to GetXmlResponseFromObject,
 * which creates the document and its result element and then runs the callback. The callback turns
 * each cached ClientMethodInfo into a Method ItemObject through GetMethodItem and serializes it
 * into that element.
 */
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal.ObjectModel;
using Aras.Server.Core.Abstractions.Internal.ObjectModel.Generic;
using Aras.Server.Core.ObjectModel.Serialization;
using System.Linq;
using System.Xml;

namespace Aras.Server.Services.Metadata
{
    internal class ClientMethodsService : IClientMethodsService
    {
        private const string ItemTypeId = "87879A09B8044DE380D59DF22DE1867F";

        private readonly ICacheClientMethods _cacheClientMethods;

        public ClientMethodsService(ICacheClientMethods cacheClientMethods)
        {
            _cacheClientMethods = cacheClientMethods;
        }

        public XmlDocument GetClientMethods()
        {
            return GetXmlResponseFromObject(resultNode =>
            {
                ClientMethodsList clientMethodsList = _cacheClientMethods.GetClientMethods();
                // Select is lazy, so each ItemObject is built only when the serializer enumerates
                // the sequence inside the writer.
                var itemObjects = clientMethodsList.ClientMethods.Select(GetMethodItem);
                
                using XmlWriter xmlWriter = resultNode.CreateNavigator().AppendChild();
                Serialization.WriteToXmlWriter(xmlWriter, itemObjects);
            });
        }

        public XmlDocument GetClientMethod(string methodId)
        {
            return GetXmlResponseFromObject(resultNode =>
            {
                ClientMethodInfo clientMethodInfo = _cacheClientMethods.GetClientMethod(methodId);
                ItemObject item = GetMethodItem(clientMethodInfo);

                using XmlWriter xmlWriter = resultNode.CreateNavigator().AppendChild();
                Serialization.WriteToXmlWriter(xmlWriter, item);
            });
        }

        private static XmlDocument GetXmlResponseFromObject(System.Action<XmlNode> getResponse)
        {
            var xmlDocument = BaseXml.CreateNewXMLDocument();
            // resultNode is the element inside the SOAP envelope that the callback fills. The
            // callback runs synchronously, so the document is complete when it is returned.
            XmlElement resultNode = Soap.MakeBordersImplementation(xmlDocument);

            getResponse(resultNode);

            return xmlDocument;
        }

        private static ItemObject GetMethodItem(ClientMethodInfo clientMethodInfo)
        {
            var methodItem = new ItemObject();
            methodItem.Attributes.Add("type", "Method");
            // Every method item built here gets this same fixed typeId.
            methodItem.Attributes.Add("typeId", ItemTypeId);
            methodItem.Attributes.Add("id", clientMethodInfo.Id);

            SetProperty(methodItem, "name", clientMethodInfo.Name);
            SetProperty(methodItem, "method_type", clientMethodInfo.MethodType);
            SetProperty(methodItem, "method_code", clientMethodInfo.MethodCode);

            return methodItem;
        }

        private static void SetProperty(ItemObject itemObject, string name, string value)
        {
            // The property is defined on the item first and then looked up by the same name to set
            // its value. Each call creates a new string-typed definition.
            IPropertyDefinition propertyDefinition = new PropertyDefinition<string>(name, false);

            itemObject.DefineProperty(propertyDefinition);
            itemObject.Property(name).SetValue(value);
        }
    }
}
