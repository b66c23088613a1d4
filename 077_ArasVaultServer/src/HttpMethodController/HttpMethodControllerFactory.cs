/*
 * Picks the controller for an incoming HTTP method and hands it the shared services it needs;
 * every call builds a new controller bound to the given VaultServer.
 */
using System.Net;
using Aras.Vault.Server.Exceptions;
using Microsoft.Extensions.Logging;

namespace Aras.Vault.Server.HttpMethodController
{
	internal class HttpMethodControllerFactory
	{
		private readonly ReplicationChannel _replicationChannel;
		private readonly IVaultFactory _vaultFactory;
		private readonly Utils.IVaultRequestService _vaultRequestService;
		private readonly UploadFileAction _uploadFileAction;
		private readonly ILoggerFactory _loggerFactory;

		public HttpMethodControllerFactory(
				ReplicationChannel replicationChannel,
				IVaultFactory vaultFactory,
				Utils.IVaultRequestService vaultRequestService,
				UploadFileAction uploadFileAction,
				ILoggerFactory loggerFactory)
		{
			_replicationChannel = replicationChannel;
			_vaultFactory = vaultFactory;
			_vaultRequestService = vaultRequestService;
			_uploadFileAction = uploadFileAction;
			_loggerFactory = loggerFactory;
		}

		public IHttpMethodController CreateHttpMethodController(string method, VaultServer vault)
		{
			// Matching is exact and case-sensitive, so "get" or "PUT" falls to the default and
			// yields 501 Not Implemented, not the 404 that BaseHttpMethodController uses for
			// unsupported operations.
			switch (method)
			{
				case "HEAD":
					return new HeadHttpMethodController(vault, _vaultFactory);
				case "GET":
					return new GetHttpMethodController(vault, _vaultFactory);
				case "POST":
					// Only POST receives the replication channel, the request service, the upload
					// action and its own logger.
					return new PostHttpMethodController(vault, _replicationChannel,
						_vaultFactory, _vaultRequestService, _uploadFileAction, _loggerFactory.CreateLogger<PostHttpMethodController>());
				default:
					throw new HttpException(
						HttpStatusCode.NotImplemented,
						"Server does not support " + method + " request"
					);
			}
		}
	}
}
