/*
 * Wraps an ApplyItem or ApplyAML call for the vault. It saves the vault token from the request
 * header, notes File items the request adds, creates or skips, and runs the request. It then
 * appends a File item with id and filename to the response message for each noted id. A fault in
 * the response ends processing before any items are appended.
 */
using System.Linq;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Vault;

/// <summary>
/// Decorator for methods that return list of File documents ([ApplyAML]/ApplyItem).
/// </summary>
internal class VaultActionProcessor : IVaultActionProcessor
{
    private const string VaultTokenHeader = "VAULTTOKEN";

    private readonly IApplyAml _applyAml;
    private readonly IApplyItem _applyItem;
    private readonly IInnovatorContext _contextII;
    private readonly IDatabase _database;
    private readonly IErrorLookup _errorLookup;
    private readonly IVaultServerHelper _vaultServerHelper;

    public VaultActionProcessor(
        IApplyAml applyAml,
        IApplyItem applyItem,
        IInnovatorContext contextII,
        IDatabase database,
        IErrorLookup errorLookup,
        IVaultServerHelper vaultServerHelper)
    {
        _applyAml = applyAml;
        _applyItem = applyItem;
        _contextII = contextII;
        _database = database;
        _errorLookup = errorLookup;
        _vaultServerHelper = vaultServerHelper;
    }

    public void Process(System.Xml.XmlDocument inDom, System.Xml.XmlDocument outDom, string action)
    {
        _vaultServerHelper.EnsureAndSaveVaultToken(_contextII.GetDecodedHeader(VaultTokenHeader));
        // Ids are collected from the request before it runs. Only File items that have an explicit
        // id attribute and an add, create or skip action qualify, so a File sent without an id is
        // not reported back.
        var itemIdsForAdd = inDom.SelectNodes("//Item[@type='File' and @id and (@action = 'add' or @action = 'create' or @action = 'skip')]")
            .Cast<System.Xml.XmlElement>()
            .Select(itemNode => itemNode.GetAttribute("id"))
            .ToArray();

        // Only the exact, case-sensitive action name VaultApplyItem selects ApplyItem; any other
        // value goes to ApplyAml.
        if (string.Equals(action, "VaultApplyItem", System.StringComparison.Ordinal))
        {
            _applyItem.ApplyItem(inDom, outDom);
        }
        else
        {
            _applyAml.Apply(inDom, outDom);
        }

        if (Soap.HasAnyFault(outDom))
        {
            return;
        }

        System.Xml.XmlElement messageNode = Soap.GetMessageNode(outDom);
        var criteria = new ItemCriteria(_errorLookup, "[ID]", itemIdsForAdd);
        var parameters = new InnovatorDBCommandParameterCollection(criteria);
        // Filenames come from the File table after the apply rather than from outDom, and an id
        // with no matching row adds no item.
        var sqlCommand = "SELECT id, filename FROM " + _database.InnDatabase.GetTableName("File") +
                         " WHERE " + criteria.SqlClause;
        IInnovatorDataSet dataSet = _database.InnDatabase.ExecuteSelectCommand(sqlCommand, parameters);
        while (!dataSet.Eof)
        {
            var fileId = (string)dataSet["id"];
            var fileName = (string)dataSet["filename"];
            System.Xml.XmlElement fileNode = BaseXml.AppendNewNode(messageNode, "Item");
            fileNode.SetAttribute("id", fileId);
            fileNode.SetAttribute("type", "File");
            XmlItem.SetItemProperty(fileNode, "filename", fileName);
            dataSet.MoveNext();
        }
    }
}
