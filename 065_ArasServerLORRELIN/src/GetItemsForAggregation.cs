/*
 * Entry point that wraps the incoming and outgoing documents in a GetItemsForAggregationAction and
 * passes it to the action processor for handling.
 */
using System;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using System.Xml;

namespace Aras.Server.LORRELIN
{
	internal class GetItemsForAggregation : IInternalMethod
	{
		private readonly IActionProcessor _actionProcessor;

		public GetItemsForAggregation(IActionProcessor actionProcessor)
		{
			_actionProcessor = actionProcessor;
		}
		void IInternalMethod.Main(XmlDocument inDom, XmlDocument outDom, Object eventData)
		{
			_actionProcessor.Process(new GetItemsForAggregationAction(inDom, outDom));
		}
	}
}
