/*
 * Sends one replication transaction to its target vault server as a File item XML request with
 * action replicate. It resolves and transforms the target and source vault URLs, then builds the
 * item from cached File type metadata. It fills in the file id, filename, source URL, transaction
 * id and replication type, and posts the request as PostReplicationTxn with the queue's vault
 * timeout. The reply is loaded into an Item only to check for an error; nothing is returned.
 */
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Microsoft.Extensions.Logging;
using System.Xml;

namespace Aras.Server.Replication.ActionHandlers;

internal sealed class SubmitTxnToVaultServerHandler : IActionHandler<SubmitTxnToVaultServer>
{
    private readonly IServerEnvironment _serverEnvironment;
    private readonly ICacheItemType _cacheItemType;
    private readonly ICacheProperties _cacheProperties;
    private readonly IGuidModule _guid;
    private readonly ILogonUserInfo _logonUserInfo;
    private readonly ILogger<SubmitTxnToVaultServerHandler> _logger;
    private readonly IVaultServer _vaultServer;
    private readonly Innovator _innovator;

    public SubmitTxnToVaultServerHandler(
        IServerEnvironment serverEnvironment,
        ICacheItemType cacheItemType,
        ICacheProperties cacheProperties,
        IGuidModule guid,
        ILogonUserInfo logonUserInfo,
        ILoggerFactory loggerFactory,
        IVaultServer vaultServer,
        IServerConnection serverConnection
    )
    {
        _serverEnvironment = serverEnvironment;
        _cacheItemType = cacheItemType;
        _cacheProperties = cacheProperties;
        _guid = guid;
        _logonUserInfo = logonUserInfo;
        _logger = loggerFactory.CreateLogger<SubmitTxnToVaultServerHandler>();
        _vaultServer = vaultServer;
        _innovator = new Innovator(serverConnection);
    }

    public void Invoke(SubmitTxnToVaultServer action)
    {
        Item txn = action.Txn;
        Item toVault = txn.getPropertyItem("to_vault");
        // The target URL comes from VaultServerHelper with the flag true. The source URL is read
        // directly from the from_vault item's vault_url property. Both then go through
        // TransformUrl.
        string url = VaultServerHelper.GetVaultUrl(toVault, true);
        url = _serverEnvironment.TransformUrl(url);
        string sourceUrl = _serverEnvironment.TransformUrl(txn.getPropertyItem("from_vault").getProperty("vault_url"));
        XmlDocument nodeDoc = BaseXml.CreateNewXMLDocument();
        ItemTypeInfo fileTypeInfo = _cacheItemType.GetItemType(CriteriaType.Name, "File");
        PropertiesList fileProperties = fileTypeInfo.GetProperties(_cacheProperties);
        XmlItem.CreateNewItem(nodeDoc, fileTypeInfo, fileProperties, _guid);

        // The root element is read after CreateNewItem has run on the document, and every
        // attribute and property below is written onto it.
        XmlElement nodeElem = nodeDoc.DocumentElement;
        nodeElem.SetAttribute("action", "replicate");
        // The request id is the transaction's file_id, not the RFile item's id, while the filename
        // is taken from RFile.
        nodeElem.SetAttribute("id", txn.getProperty("file_id"));
        XmlItem.SetItemProperty(nodeElem, "filename", action.RFile.getProperty("filename"));
        XmlItem.SetItemProperty(nodeElem, "from_vault", sourceUrl);
        XmlItem.SetItemProperty(nodeElem, "txn_id", txn.getID());
        XmlItem.SetItemProperty(nodeElem, "replication_type", txn.getPropertyItem("replication_rule").getProperty("replication_type"));

        XmlDocument replyDoc = BaseXml.CreateNewXMLDocument();
        string arasUser = _logonUserInfo.ArasUser;
        // VaultInfo uses the transformed target URL, so the request goes to the same address that
        // the error messages report.
        VaultInfo vaultInfo = new VaultInfo(toVault.getProperty("id"), toVault.getProperty("name"), url);
        _vaultServer.SendRequestToVaultServer(vaultInfo, nodeElem.OuterXml, "PostReplicationTxn", replyDoc, null, arasUser, false, action.QueueParameters.VaultTimeout);

        Item response = _innovator.newItem();
        response.loadAML(replyDoc.OuterXml);

        if (response.isError())
        {
            // The failure is both logged and thrown with the same URL, target vault id and error
            // text, and the exception message is formatted with the invariant culture.
            _logger.LogError("Replication request to the vault server {Url} with id: {Id} failed: {ErrorString}", url, txn.getPropertyItem("to_vault").getID(), response.getErrorString());
            throw new ReplicationException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Replication request to the vault server '{0}' with id: '{1}' failed: {2}", url, txn.getPropertyItem("to_vault").getID(), response.getErrorString()));
        }
    }
}
