/*
 * Entry point that wraps the incoming and outgoing documents in a GetForumsForUserAction and
 * passes it to the action processor, whose handler writes the user's forums into the output
 * document.
 */
using System.Xml;
using Aras.Server.Core;
using Aras.Mediator;
using Aras.Server.Lorrelin.LorrelinManager;

namespace Aras.Server.LORRELIN
{
	internal sealed class GetForumsForUser : IInternalMethod
	{
		private readonly IActionProcessor _actionProcessor;

		public GetForumsForUser(IActionProcessor actionProcessor)
		{
			_actionProcessor = actionProcessor;
		}

		#region IInternalMethod implementation

		void IInternalMethod.Main(XmlDocument inDom, XmlDocument outDom, object eventData)
		{
			_actionProcessor.Process(new GetForumsForUserAction(inDom, outDom));
		}

		#endregion
	}
}
