using Aras.Mediator;

namespace Aras.Server.LORRELIN
{
    /// <summary>
    /// Method to create all required fields for email digest and call SendEmailDigest method
    /// </summary>
    internal class CreateSendEmailDigest : Core.IInternalMethod
    {
        private readonly IActionProcessor _actionProcessor;

        public CreateSendEmailDigest(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        void Core.IInternalMethod.Main(System.Xml.XmlDocument inDom, System.Xml.XmlDocument outDom, object? _eventData)
        {
            // Only the request is forwarded; outDom is not written here, so the sending step does
            // not put a result in the response.
            _actionProcessor.Process(new CreateSendEmailDigestAction(inDom));
        }
    }
}
