/*
 * Builds locale-specific formatting values by layering JSON files. The root file is read first,
 * then one file for each locale prefix, and each later file overwrites only the fields it sets.
 * Derived types supply the directory and the file name and declare the data-member fields.
 * GetFormatInfoFromJson reads a file, getPureJsonString cuts the JSON object out of the text
 * around it, and Mixin merges the non-null fields into this instance. ToJson serializes the merged
 * result back to JSON.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Aras.Client.MetaDataInfo
{
	[DataContract]
	public abstract class AFormatInfo
	{
		internal AFormatInfo()
		{
		}

		internal AFormatInfo(string webRootPath, string locale)
		{
			AFormatInfo instForParent = GetFormatInfoFromJson("root", webRootPath);
			Mixin(instForParent);

			// Each pass adds one more part of the locale, so "de-CH" loads "de" and then "de-CH",
			// and the most specific file is merged last and wins.
			string[] localeParts = locale.Split('-');
			string curLocale = string.Empty;
			for (var i = 0; i < localeParts.Length; i++)
			{
				curLocale += ((!string.IsNullOrEmpty(curLocale)) ? "-" : String.Empty) + localeParts[i];
				AFormatInfo instance = GetFormatInfoFromJson(curLocale, webRootPath);
				if (instance != null)
				{
					Mixin(instance);
				}
			}
		}

		protected abstract string SourceDirectoryPath
		{
			get;
		}

		protected abstract string SourceFileName
		{
			get;
		}

		/// <summary>
		/// Visits only the instance fields declared directly on the runtime type, because
		/// DeclaredOnly skips inherited ones, and NonPublic includes internal fields. A null in
		/// source keeps the current value, so a partial file cannot erase values merged from an
		/// earlier one.
		/// </summary>
		public void Mixin(AFormatInfo source)
		{
			var fieldsInfo = this.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance);
			foreach (var info in fieldsInfo)
			{
				// The FieldInfo comes from this object's type, so source must be an instance of
				// that type for GetValue to succeed.
				var val = info.GetValue(source);
				if (val == null)
				{
					continue;
				}

				info.SetValue(this, val);
			}
		}

		public object Clone()
		{
			// Builds a new instance of the same runtime type and lets Mixin copy this object's
			// non-null fields into it.
			var result = (AFormatInfo)Activator.CreateInstance(GetType());
			result.Mixin(this);
			return result;
		}

		public string ToJson()
		{
			return SerializeToJson(this);
		}

		private static string SerializeToJson(AFormatInfo obj)
		{
			var dcResultSerializer = new DataContractJsonSerializer(obj.GetType());
			using (var memoryStream = new MemoryStream())
			{
				dcResultSerializer.WriteObject(memoryStream, obj);
				return Encoding.UTF8.GetString(memoryStream.ToArray());
			}
		}

		private AFormatInfo GetFormatInfoFromJson(string locale, string webRootPath)
		{
			var isRoot = string.Compare(locale, "root", StringComparison.OrdinalIgnoreCase) == 0;
			// For root, the locale folder is an empty segment, so the path is the source directory
			// plus the file name. Otherwise the locale becomes a subfolder, and a missing file
			// returns null.
			var filePath = Path.Combine(webRootPath, SourceDirectoryPath, !isRoot ? locale : string.Empty, SourceFileName);
			if (!File.Exists(filePath))
			{
				return null;
			}
			string jsonText;
			using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
			{
				using (var reader = new StreamReader(stream))
				{
					jsonText = reader.ReadToEnd();
					jsonText = getPureJsonString(jsonText, isRoot);
				}
			}

			// The serializer sets only the members present in the JSON, so absent members stay
			// null and Mixin later skips them.
			using (var processedStream = GenerateStreamFromString(jsonText))
			{
				var dcResultSerializer = new DataContractJsonSerializer(GetType());
				return (AFormatInfo)dcResultSerializer.ReadObject(processedStream);
			}
		}

		private static Stream GenerateStreamFromString(string input)
		{
			// The writer is never disposed, so the stream stays open. Rewinding to 0 lets
			// ReadObject start at the first character.
			var stream = new MemoryStream();
			var streamWriter = new StreamWriter(stream);
			streamWriter.Write(input);
			streamWriter.Flush();
			stream.Position = 0;
			return stream;
		}

		private static string getPureJsonString(string dojoJsFileText, bool removeRoot)
		{
			var startIndex = dojoJsFileText.IndexOf("{", StringComparison.OrdinalIgnoreCase);
			var endIndex = dojoJsFileText.LastIndexOf("}", StringComparison.OrdinalIgnoreCase);

			if (startIndex < 0 || endIndex < 0 || startIndex > endIndex)
			{
				throw new ArgumentOutOfRangeException(FormattableString.Invariant($"Corrupted dojoJsFileText, start={startIndex}, end={endIndex}"));
			}

			// Keeps the text from the first "{" through the last "}". For example, the text
			// "x({a:1});" gives "{a:1}".
			var result = dojoJsFileText.Substring(startIndex, endIndex - startIndex + 1);

			if (removeRoot)
			{
				// For the root file, searching from index 1 and ending before the final brace
				// removes one more level of nesting. For example, {r:{"k":"v"}} becomes {"k":"v"}.
				startIndex = result.IndexOf("{", 1, StringComparison.OrdinalIgnoreCase);
				endIndex = result.LastIndexOf("}", result.Length - 2, StringComparison.OrdinalIgnoreCase);
				if (startIndex < 0 || endIndex < 0 || startIndex > endIndex)
				{
					throw new ArgumentOutOfRangeException(FormattableString.Invariant($"Corrupted root dojoJsFileText, start={startIndex}, end={endIndex}"));
				}

				result = result.Substring(startIndex, endIndex - startIndex + 1);
			}

			return result;
		}
	}
}
