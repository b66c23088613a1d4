/*
 * Handles an on-delete event by running the event's base item delete into outDom.
 */
using Aras.Server.Core;
using System.Xml;

namespace Aras.CMF.PublicAPI.InternalMethods
{
	internal class CmfPropertyOnDelete: IInternalMethod
	{
		public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
		{
			var onDeleteArgs = (OnDeleteEventArgs)eventData;
			onDeleteArgs.BaseDeleteItem(outDom, false);
		}
	}
}
