/*
 * Gives every HTTP method controller a default for each operation of IHttpMethodController. Each
 * virtual method here throws an HttpException with status 404, so a subclass overrides only the
 * operations its HTTP method serves. The error text names the controller's HttpMethod and the
 * VaultServer's current SoapAction, so subclasses set HttpMethod in their constructor before any
 * operation can reach NotSupported.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using System.Xml;
using Aras.Vault.Server.Exceptions;


namespace Aras.Vault.Server.HttpMethodController
{
	internal class BaseHttpMethodController : IHttpMethodController
	{
		protected readonly VaultServer Vault;

		protected BaseHttpMethodController(VaultServer vault)
		{
			Vault = vault;
		}

		/// <summary>
		/// Stays null unless a subclass sets it; here it only feeds the error text built by
		/// NotSupported.
		/// </summary>
		public string HttpMethod { get; set; }

		public virtual Task ProcessApplyItem()
		{
			throw NotSupported();
		}

		public virtual Task GetFile()
		{
			throw NotSupported();
		}

		public virtual Task GetReplicatedFile()
		{
			throw NotSupported();
		}

		public virtual Task ProcessBeginTransaction()
		{
			throw NotSupported();
		}

		public virtual Task ProcessCommitTransaction()
		{
			throw NotSupported();
		}

		public virtual void ProcessRollbackTransaction()
		{
			throw NotSupported();
		}

		public virtual Task PostReplicationTxn()
		{
			throw NotSupported();
		}

		public virtual Task UploadFile()
		{
			throw NotSupported();
		}

		public virtual Task PrepareDeleteFile(XmlDocument inXml, XmlDocument outXml)
		{
			throw NotSupported();
		}

		public virtual Task ConfirmDeleteFile(XmlDocument inXml, XmlDocument outXml)
		{
			throw NotSupported();
		}

		public virtual Task RestoreFile(XmlDocument inXml, XmlDocument outXml)
		{
			throw NotSupported();
		}

		public virtual Task CloneFile(XmlDocument inXml, XmlDocument outXml)
		{
			throw NotSupported();
		}

		public virtual Task DeleteClone(XmlDocument inXml, XmlDocument outXml)
		{
			throw NotSupported();
		}

		public virtual Task RenameFile(XmlDocument inXml, XmlDocument outXml)
		{
			throw NotSupported();
		}

		public virtual void ConfirmAddFile(XmlDocument inXml, XmlDocument outXml)
		{
			throw NotSupported();
		}

		/// <summary>
		/// Returns the exception instead of throwing it, so each caller writes throw NotSupported()
		/// and the throw happens in the overridden member. For example, a GET controller asked for
		/// UploadFile yields 404 with "Server does not support GET request for '...' SOAP-Action".
		/// </summary>
		private Exception NotSupported()
		{
			return new HttpException(
					HttpStatusCode.NotFound,
					$"Server does not support {HttpMethod} request for '{Vault.SoapAction}' SOAP-Action"
				);
		}
	}
}
