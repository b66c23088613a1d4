/*
 * Serves file downloads: GetFile and GetReplicatedFile both read the fileID query value and pass
 * it to ProcessGetFile, and they differ only in their trace text. ProcessGetFile validates fileID
 * and fileName, then either reuses the VaultServer's open transaction or checks permissions and
 * begins one for this file. It locates the file in the permanent or recycle-bin container and
 * streams it through HttpFileSender. Afterwards it commits the transaction if that transaction is
 * implicit, and closes the Innovator session.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Aras.Vault.Server.Exceptions;
using Aras.Vault.Server.Interface;
using Aras.Vault.Server.Plugins.Abstractions;
using static System.FormattableString;

namespace Aras.Vault.Server.HttpMethodController
{
	internal class GetHttpMethodController : BaseHttpMethodController
	{
		private readonly IVaultFactory _vaultFactory;

		public GetHttpMethodController(VaultServer vault, IVaultFactory vaultFactory)
			: base(vault)
		{
			_vaultFactory = vaultFactory;
			HttpMethod = "GET";
		}

		public override async Task GetFile()
		{
			string fileId = Vault.Request.HttpRequest.Query["fileID"];

			Trace.Write(Invariant($"Start processing of get file request. File Id = {fileId}"));
			await ProcessGetFile(fileId);
			Trace.Write(Invariant($"Complete processing of get file request. File Id = {fileId}"));
		}

		public override async Task GetReplicatedFile()
		{
			string fileId = Vault.Request.HttpRequest.Query["fileID"];

			Trace.Write(Invariant($"Start processing of get replicated file request. File Id = {fileId}"));
			await ProcessGetFile(fileId);
			Trace.Write(Invariant($"Complete processing of get replicated file request. File Id = {fileId}"));
		}

		private async Task ProcessGetFile(string fileId)
		{
			if (string.IsNullOrEmpty(fileId))
			{
				VaultServer.SendErrorAndStopMissing("File id");
			}

			VaultServer.CheckFilePathComponent("fileID", fileId, HttpStatusCode.NotFound);

			string fileName = Vault.Request.HttpRequest.Query["fileName"];

			if (string.IsNullOrEmpty(fileName))
			{
				VaultServer.SendErrorAndStopMissing("File name");
			}

			VaultServer.CheckFilePathComponent("fileName", fileName, HttpStatusCode.NotFound);

			// With no transaction yet, permission is checked before one is begun for just this
			// file, so the containment check below passes for it.
			if (Vault.Transaction == null)
			{
				await Vault.CheckFilesPermissions(new[] { fileId });
				Vault.BeginTransaction(new[] { fileId }, true);
			}

			// An existing transaction must already list the file; otherwise the request fails with
			// 404 as a SOAP fault.
			if (!Vault.Transaction.FilesIds.Contains(fileId))
			{
				throw new SoapFaultException(
						Invariant($"File with id = '{fileId}' is absent within the transaction '{Vault.Transaction.Id}'."),
						HttpStatusCode.NotFound
					);
			}

			// The lookup is given both the permanent and the recycle-bin containers.
			IVaultFile vaultFile = _vaultFactory.GetFile(
					new VaultFileOptions
					{
						DbName = Vault.DatabaseName,
						FileId = fileId
					},
					new[] { VaultFileContainer.Permanent, VaultFileContainer.RecycleBin }
				);

			ContentTypeInfo contTypeInfo = await Vault.GetContType(fileName,
					null, vaultFile);
			try
			{
				await HttpFileSender.FillRequest(
						Vault.Request,
						Vault.HttpResponse,
						Vault.VaultServerOptions.CacheControlMaxAge,
						vaultFile.AsReadOnly(),
						contTypeInfo,
						fileName
					);
			}
			catch (HttpException ex)
			{
				// Read failures surface as SOAP faults that carry the file's id and name and keep
				// the original HTTP status.
				throw new SoapFaultException(
						Invariant($"Error while reading file [ID = {vaultFile.Id}; Name = {vaultFile.Name}] - ({ex.Message})"),
						ex.HttpCode
					);
			}

			if (Vault.Transaction.IsImplicit)
			{
				Vault.CommitTransaction(Vault.Transaction.Id, null);
			}

			Vault.CloseInnovatorSession();
		}
	}
}
