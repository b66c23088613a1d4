/*
 * Fluent builder that configures an ItemTypeRequestService by forwarding each setter to the
 * instance it currently holds and returning itself for chaining. CreateNew or SetService has to be
 * called first. Otherwise _service is null, the setters throw NullReferenceException and Build
 * returns null.
 */
using System;
using System.Xml;
using Aras.Server.Core.Abstractions;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Models;

namespace Aras.Server.Services.Metadata
{
    internal class ItemTypeRequestServiceBuilder: IItemTypeRequestServiceBuilder
    {
        /// <summary>
        /// This instance is shared across calls on the builder. CreateNew replaces it, so a builder
        /// reused for two services needs CreateNew between them.
        /// </summary>
        private ItemTypeRequestService _service;
        private readonly IErrorLookup _errorLookup;
        private readonly ISoapActionProcessor _soapActionProcessor;
        
        public ItemTypeRequestServiceBuilder(IErrorLookup errorLookup, ISoapActionProcessor soapActionProcessor)
        {
            _errorLookup = errorLookup;
            _soapActionProcessor = soapActionProcessor;
        }
        
        public IItemTypeRequestServiceBuilder CreateNew()
        {
            // The stored dependencies go to the new service, which wires them into its default
            // processor and wrapper.
            _service = new ItemTypeRequestService(_errorLookup, _soapActionProcessor);
            return this;
        }

        public IItemTypeRequestServiceBuilder SetService(ItemTypeRequestService service)
        {
            _service = service;
            return this;
        }

        public IItemTypeRequestServiceBuilder SetSoapAction(string value)
        {
            _service.SetSoapAction(value);
            return this;
        }

        public IItemTypeRequestServiceBuilder SetType(string value)
        {
            _service.SetType(value);
            return this;
        }

        public IItemTypeRequestServiceBuilder SetActionProcessor(Func<string, XmlDocument, XmlDocument> soapActionsProcessor)
        {
            _service.SetActionProcessor(soapActionsProcessor);
            return this;
        }

        public IItemTypeRequestServiceBuilder SetPostRequestBuilder(Func<MetadataRequestQueryParams, string, string> builder)
        {
            _service.SetPostRequestBuilder(builder);
            return this;
        }

        public IItemTypeRequestServiceBuilder SetPostProcessItemResultWrapper(
            Func<XmlDocument, XmlDocument, string, XmlNode> wrapper)
        {
            _service.SetPostProcessItemResultWrapper(wrapper);
            return this;
        }

        public IItemTypeRequestService Build()
        {
            // Returns the same instance the builder still holds, so setters called after Build
            // keep changing the built service.
            return _service;
        }
    }
}
