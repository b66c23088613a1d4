/*
 * Entry point that wraps the incoming and outgoing documents in a GetForumSearchItemsAction and
 * passes it to the action processor. The handler for that action fills the output document.
 */
using System;
using System.ComponentModel.Design;
using System.Xml;
using Aras.Server.Core;
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.LORRELIN
{
	internal class GetForumSearchItems : IInternalMethod
	{
		private readonly IActionProcessor _actionProcessor;

		public GetForumSearchItems(IActionProcessor actionProcessor)
		{
			_actionProcessor = actionProcessor;
		}

		#region IInternalMethod implementation

		void IInternalMethod.Main(XmlDocument inDom, XmlDocument outDom, Object eventData)
		{
			_actionProcessor.Process(new GetForumSearchItemsAction(inDom, outDom));
		}

		#endregion
	}
}
