/*
 * Acts as the fallback file type resolver: when no earlier result exists, it reports the file's
 * extension with no file type id and the generic binary MIME type.
 */
using System.Diagnostics;
using System.Threading.Tasks;

namespace Aras.Vault.Server.Utils
{
	internal class NotRecognizedFileTypeResolverStrategy : IFileTypeResolverStrategy
	{
		private const string DefaultMimeType = "application/octet-stream";

		public Task<ContentTypeInfo[]> GetContentTypeInfos(FileTypeResolverContext resolverContext, ContentTypeInfo[] resolvedContentTypes)
		{
			// A non-empty earlier result is passed through untouched, so this strategy only fills
			// the gap.
			if (resolvedContentTypes != null && resolvedContentTypes.Length > 0)
				return Task.FromResult(resolvedContentTypes);

			Trace.Write("Enter", "NotRecognizedFileTypeResolverStrategy GetContentTypeInfos");
			string extension = Utils.GetFileExt(resolverContext.FileName);
			var res = new[] { new ContentTypeInfo(extension, null, DefaultMimeType) };
			Trace.Write("Exit", "NotRecognizedFileTypeResolverStrategy GetContentTypeInfos");
			return Task.FromResult(res);
		}
	}
}
