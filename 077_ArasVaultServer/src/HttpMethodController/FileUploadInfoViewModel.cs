/*
 * Holds the fields of one file upload: file id, name, a Range, total length and the bytes.
 */
namespace Aras.Vault.Server.HttpMethodController
{
	internal class FileUploadInfoViewModel
	{
		public string FileId { get; set; }
		public string FileName { get; set; }
		public Range Range { get; set; }
		public long TotalLength { get; set; }
		public byte[] Data { get; set; }
	}
}
