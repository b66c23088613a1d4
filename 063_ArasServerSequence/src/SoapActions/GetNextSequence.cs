/*
 * Links the "GetNextSequence" SOAP action to the sequence service. The record carries the request
 * and response documents, and the handler passes both straight to ISequence.
 */
namespace Aras.Server.Sequence.SoapActions
{
    using System.Xml;

    using Core;
    using Core.Abstractions.Internal;

    using Mediator;

    [SoapActionAttribute("GetNextSequence")]
    internal sealed record GetNextSequence(XmlDocument InDom, XmlDocument OutDom) : IAction;

    internal sealed class GetNextSequenceHandler : IActionHandler<GetNextSequence>
    {
        private readonly ISequence _sequence;

        public GetNextSequenceHandler(ISequence sequence)
        {
            _sequence = sequence;
        }

        /// <summary>
        /// The handler writes nothing itself. Every result or fault goes into action.OutDom.
        /// </summary>
        public void Invoke(GetNextSequence action)
        {
            _sequence.GetNextSequence(action.InDom, action.OutDom);
        }
    }
}
