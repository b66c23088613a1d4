/*
 * Creates a format-info object by name. It checks the locale, builds a type name from the kind,
 * allows only "Date" or "Number", and constructs the type with the web root and the locale.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Aras.Client.MetaDataInfo
{
	internal static class FormatHelper
	{
		private const string TypeFormat = "Aras.Client.MetaDataInfo.{0}FormatInfo";
		private static readonly HashSet<string> AllowedTypes = new HashSet<string> { "Date", "Number" };

		internal static AFormatInfo GetFormat(string type, string locale, string webRootPath)
		{
			try
			{
				// Used only as a check; a locale this rejects is replaced with "en-us".
				CultureInfo.CreateSpecificCulture(locale);
			}
			catch (ArgumentException)
			{
				locale = "en-us";
			}

			var typeName = string.Format(CultureInfo.InvariantCulture, TypeFormat, type);
			var classType = Type.GetType(typeName);
			// Both the whitelist and a resolvable type are required; otherwise an
			// InvalidOperationException is thrown.
			if (!AllowedTypes.Contains(type) || classType == null)
			{
				throw new InvalidOperationException("Type '" + typeName + "' is not found.");
			}

			return (AFormatInfo)Activator.CreateInstance(classType, webRootPath, locale);
		}
	}
}
