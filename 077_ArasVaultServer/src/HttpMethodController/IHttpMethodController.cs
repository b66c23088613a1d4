/*
 * Declares the vault's SOAP actions. Transaction, upload and download actions take no parameters.
 * File deletion, restore, clone and rename actions receive the request document and a response
 * document to write into. All return a Task except ProcessRollbackTransaction and ConfirmAddFile.
 */
using System.Xml;

namespace Aras.Vault.Server.HttpMethodController
{
    /// <summary>
    /// The SOAP actions of the vault, served per HTTP method.
    /// </summary>
    internal interface IHttpMethodController
    {
        Task ProcessApplyItem();
        Task GetFile();
        Task GetReplicatedFile();
        Task ProcessBeginTransaction();
        Task ProcessCommitTransaction();
        /// <summary>
        /// Synchronous, unlike the other transaction actions.
        /// </summary>
        void ProcessRollbackTransaction();
        Task PostReplicationTxn();
        Task UploadFile();
        Task PrepareDeleteFile(XmlDocument inXml, XmlDocument outXml);
        Task ConfirmDeleteFile(XmlDocument inXml, XmlDocument outXml);
        Task RestoreFile(XmlDocument inXml, XmlDocument outXml);
        Task CloneFile(XmlDocument inXml, XmlDocument outXml);
        Task DeleteClone(XmlDocument inXml, XmlDocument outXml);
        Task RenameFile(XmlDocument inXml, XmlDocument outXml);
        void ConfirmAddFile(XmlDocument inXml, XmlDocument outXml);
    }
}
