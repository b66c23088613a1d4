/*
 * Appends each donor item the acceptor does not already contain, in donor order, and throws if
 * either list is null; a value repeated in the donor is added only once.
 */
using System;
using System.Collections.Generic;

namespace Aras.Server.Workflow
{
	internal static class ListExtensions
	{
		public static void AddNew<T>(this List<T> acceptor, List<T> donor)
		{
			if (acceptor == null)
			{
				throw new ArgumentNullException(nameof(acceptor));
			}

			if (donor == null)
			{
				throw new ArgumentNullException(nameof(donor));
			}

			foreach (var item in donor)
			{
				if (!acceptor.Contains(item))
				{
					acceptor.Add(item);
				}
			}
		}
	}
}
