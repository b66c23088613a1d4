using System;
using Aras.IOM;

namespace Aras.Server.Core
{
	/// <summary>
	/// An error Item turned into an exception; the message is the item's error string.
	/// </summary>
	public class ItemErrorException : Exception
	{
		public ItemErrorException(Item error) : base(error.getErrorString())
		{
			Error = error;
		}

		public Item Error { get; }
	}
}
