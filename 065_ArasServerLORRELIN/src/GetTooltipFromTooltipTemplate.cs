/*
 * Server entry point that packs the input and output documents into a
 * GetTooltipFromTooltipTemplateAction and passes it to the action processor. Any output is left to
 * that action's handler, and eventData is ignored.
 */
using System.Xml;
using Aras.Server.Core;
using Aras.Mediator;

namespace Aras.Server.LORRELIN
{
    internal class GetTooltipFromTooltipTemplate : IInternalMethod
    {
        private readonly IActionProcessor _actionProcessor;
        
        public GetTooltipFromTooltipTemplate(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        void IInternalMethod.Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            _actionProcessor.Process(new GetTooltipFromTooltipTemplateAction(inDom, outDom));
        }
    }
}
