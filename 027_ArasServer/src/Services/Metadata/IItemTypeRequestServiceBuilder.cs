/*
 * Fluent builder for an item type request service. CreateNew starts a fresh builder, each setter
 * returns the builder so calls chain, and Build produces the service. The action processor maps a
 * SOAP action name and request XML to response XML.
 */
using System;
using System.Xml;

namespace Aras.Server.Services.Metadata
{
    internal interface IItemTypeRequestServiceBuilder
    {
        IItemTypeRequestServiceBuilder CreateNew();

        IItemTypeRequestServiceBuilder SetSoapAction(string value);

        IItemTypeRequestServiceBuilder SetType(string value);

        IItemTypeRequestServiceBuilder SetActionProcessor(Func<string, XmlDocument, XmlDocument> soapActionsProcessor);

        IItemTypeRequestServiceBuilder SetPostRequestBuilder(
            Func<Aras.Server.Models.MetadataRequestQueryParams, string, string> builder);

        IItemTypeRequestServiceBuilder SetPostProcessItemResultWrapper(
            Func<XmlDocument, XmlDocument, string, XmlNode> wrapper);

        IItemTypeRequestService Build();
    }
}
