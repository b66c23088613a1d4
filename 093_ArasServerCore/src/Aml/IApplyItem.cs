using System.Xml;

namespace Aras.Server.Core.Abstractions.Internal
{
	/// <summary>Runs the one Item request in inDom; the SOAP answer goes to outDom.</summary>
	public interface IApplyItem
	{
		void ApplyItem(XmlDocument inDom, XmlDocument outDom);
	}

	/// <summary>Adds the Item in inDom; the SOAP answer goes to outDom.</summary>
	public interface IAddItem
	{
		void AddItem(XmlDocument inDom, XmlDocument outDom);

		/// <summary>Adds the Items in inDom as the instructions direct (values, ids, events).</summary>
		void AddItem(XmlDocument inDom, AddItemInternal.AddItemImplementationAdditionalInfo instructions, XmlDocument outDom);
	}

	/// <summary>Deletes the Item in inDom; the SOAP answer goes to outDom.</summary>
	public interface IDelete
	{
		void DeleteItem(XmlDocument inDom, XmlDocument outDom);

		/// <summary>Deletes the items of the named type with those ids; a failure throws.</summary>
		void DeleteItem(string itemTypeName, string[] idList);

		/// <summary>Purges the Items in inDom (each generation alone) as the instructions direct.</summary>
		void PurgeItem(XmlDocument inDom, XmlDocument outDom, DeleteItemInstructions instructions);
	}
}
