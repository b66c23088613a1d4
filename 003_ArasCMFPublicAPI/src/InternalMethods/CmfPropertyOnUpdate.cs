/*
 * Handles an on-update event by running the event's base item update into outDom.
 */
using Aras.Server.Core;
using System.Xml;

namespace Aras.CMF.PublicAPI.InternalMethods
{
	internal class CmfPropertyOnUpdate: IInternalMethod
	{
		public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
		{
			var onUpdateArgs = (OnUpdateEventArgs)eventData;
			onUpdateArgs.BaseUpdateItem(outDom, false);
		}
	}
}
