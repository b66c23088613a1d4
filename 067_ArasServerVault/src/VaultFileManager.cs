/*
 * Finds which vaults hold a file and keeps its Located relationships consistent. Lookups query the
 * Vault, Located, File and User tables directly. When nothing is found they either throw or write
 * a SOAP fault into the caller's document. FixFileLocated ties the parts together: it picks a
 * vault from the item or from the user's preference and deletes every Located row except one that
 * points at that vault. It adds one if none remains, then returns that vault's cached info.
 */
using System;
using System.Collections.Generic;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Vault;

/// <summary>
/// Implements IVaultFileManager interface.
/// </summary>
internal class VaultFileManager : IVaultFileManager
{
    private readonly IAddItem _addItem;
    private readonly ICacheVaultServer _cacheVaultServer;
    private readonly IDatabase _database;
    private readonly IDelete _deleteItem;
    private readonly IErrorLookup _errorLookup;
    private readonly IGetItem _getItem;
    private readonly ILogonUserInfo _logonUserInfo;

    public VaultFileManager(
        IAddItem addItem,
        ICacheVaultServer cacheVaultServer,
        IDatabase database,
        IDelete deleteItem,
        IErrorLookup errorLookup,
        IGetItem getItem,
        ILogonUserInfo logonUserInfo)
    {
        _addItem = addItem;
        _cacheVaultServer = cacheVaultServer;
        _database = database;
        _deleteItem = deleteItem;
        _errorLookup = errorLookup;
        _getItem = getItem;
        _logonUserInfo = logonUserInfo;
    }

    /// <summary>
    /// Reads only the filename column of the File row with this id; a null value becomes an empty
    /// string.
    /// </summary>
    public string GetFileName(ItemTypeInfo fileItemTypeInfo, string fileId)
    {
        return ((IInnovatorDataSet)_getItem.GetItemInfoFromDatabase(
            fileItemTypeInfo,
            ["filename"],
            new ItemCriteria(_errorLookup, "id", fileId)))
            .GetValue<string>("filename") ?? string.Empty;
    }

    /// <summary>
    /// Lists the vaults holding the file as id and URL pattern pairs with an empty name.
    /// nonStaleOnly limits them to vaults located at the file's highest file_version. An empty
    /// result throws rather than returning an empty list.
    /// </summary>
    public List<VaultInfo> GetAllFileVaults(string fileId, bool nonStaleOnly)
    {
        var vaultInfoList = new List<VaultInfo>();
        string sqlCommand;
        var parameters = new InnovatorDBCommandParameterCollection();
        parameters.Add("@id", InnovatorDataType.String, fileId);
        var locatedTableName = _database.InnDatabase.GetTableName("Located");
        var vaultTableName = _database.InnDatabase.GetTableName("Vault");
        if (nonStaleOnly)
        {
            // the last version only
            sqlCommand = $"""
                          SELECT id, vault_url_pattern 
                          FROM   {vaultTableName}
                          WHERE  id IN (SELECT related_id 
                          FROM   {locatedTableName}
                          WHERE  source_id = @id 
                          AND vault_url_pattern IS NOT NULL 
                          AND file_version = (SELECT MAX(file_version) 
                          FROM   {locatedTableName}
                          WHERE  source_id = @id)) 
                          """;
        }
        else
        {
            // Every version counts here, so a vault that held only an older version is still
            // listed.
            sqlCommand = $"""
                          SELECT id, vault_url_pattern 
                          FROM   {vaultTableName}
                          WHERE  id IN (SELECT related_id 
                          FROM   {locatedTableName}
                          WHERE  source_id = @id) 
                          AND vault_url_pattern IS NOT NULL 
                          """;
        }

        IInnovatorDataSet dataSet = _database.InnDatabase.ExecuteSelectCommand(sqlCommand, parameters);
        // The fault is built in a fresh document only to carry it inside the exception; nothing is
        // returned on this path.
        if (dataSet.Eof)
        {
            System.Xml.XmlDocument outDom = BaseXml.CreateNewXMLDocument();
            Soap.SetErrorMessage(
                outDom,
                FaultCodes.Aras_GeneralServerFault,
                _errorLookup.Lookup("AddFileToClone_FailedToFindVault", fileId),
                "No vault for the File (id=" + fileId + ") found");
            throw new InnovatorServerException(outDom);
        }

        while (!dataSet.Eof)
        {
            vaultInfoList.Add(new VaultInfo(dataSet.GetValue<string>("id"), string.Empty, dataSet.GetValue<string>("vault_url_pattern")));
            dataSet.MoveNext();
        }

        return vaultInfoList;
    }

    /// <summary>
    /// Picks one vault that holds the file's latest version, preferring the logged-on user's
    /// default vault. outDom is cleared first; when no vault qualifies it receives a fault and null
    /// is returned.
    /// </summary>
    public VaultInfo GetNonStaleVault(string fileId, System.Xml.XmlDocument outDom)
    {
        VaultInfo result = null;
        outDom.RemoveAll();
        InnovatorDatabase db = _database.InnDatabase;
        var parameters = new InnovatorDBCommandParameterCollection
        {
            { "@fid", InnovatorDataType.String, fileId },
            { "@uid", InnovatorDataType.String, _logonUserInfo.ArasUserId },
            { "@int_1", InnovatorDataType.Integer, 1 },
        };

        string vaultTableName = db.GetTableName("Vault");
        string locatedTableName = db.GetTableName("Located");
        string userTableName = db.GetTableName("User");

        // The first SELECT returns the default vault if it holds the latest version. The second
        // SELECT is guarded by NOT EXISTS on that same condition, so it returns one unordered
        // latest-version vault only when the first finds nothing. TOP (@int_1), with @int_1 set to
        // 1, caps that fallback at one row. Example: with the latest version in vaults A and B, a
        // default of B gives B, while a default of C gives either A or B.
        string sqlCommand = "SELECT " + vaultTableName + ".id, " + vaultTableName + ".vault_url_pattern"
                            + " FROM " + locatedTableName + " INNER JOIN " + vaultTableName
                            + " on " + vaultTableName + ".id = " + locatedTableName + ".related_id "
                            + " WHERE " + locatedTableName + ".source_id=@fid"
                            + " AND " + locatedTableName + ".file_version = ( SELECT max(" + locatedTableName + ".file_version)"
                            + " FROM " + locatedTableName + " WHERE " + locatedTableName + ".source_id=@fid)"
                            + " AND " + locatedTableName + ".related_id = (SELECT default_vault from " + userTableName + " WHERE id=@uid)"
                            + " UNION "
                            + " SELECT TOP (@int_1) " + vaultTableName + ".id, " + vaultTableName + ".vault_url_pattern FROM " + locatedTableName + " INNER JOIN " + vaultTableName
                            + " on " + vaultTableName + ".id = " + locatedTableName + ".related_id "
                            + " WHERE " + locatedTableName + ".source_id=@fid"
                            + " AND " + locatedTableName + ".file_version = ( SELECT max(" + locatedTableName + ".file_version)"
                            + " FROM " + locatedTableName + " WHERE " + locatedTableName + ".source_id=@fid)"
                            + " AND NOT EXISTS "
                            + " (SELECT related_id FROM " + locatedTableName + " WHERE " + locatedTableName + ".source_id=@fid"
                            + " AND " + locatedTableName + ".file_version = ( SELECT max(" + locatedTableName + ".file_version)"
                            + " FROM " + locatedTableName + " WHERE " + locatedTableName + ".source_id=@fid)"
                            + " AND " + locatedTableName + ".related_id = (SELECT default_vault from " + userTableName + " WHERE id=@uid))";

        IInnovatorDataSet dataSet = db.ExecuteSelectCommand(sqlCommand, parameters);
        if (dataSet.Eof)
        {
            Soap.SetErrorMessage(outDom, FaultCodes.Aras_GeneralServerFault, _errorLookup.Lookup("AddFileToClone_FailedToFindVault", fileId), "No non-stale vault for the File (id=" + fileId + ") found");
        }
        else
        {
            // UNION removes duplicate rows, so at most one vault comes back and the first row is
            // the answer.
            result = new VaultInfo(dataSet.GetValue<string>("id"), string.Empty, dataSet.GetValue<string>("vault_url_pattern"));
        }

        return result;
    }

    /// <summary>
    /// Returns the id of one vault holding any version of the file, choosing the user's default
    /// vault first and then the lowest Located sort_order. A null or empty fileId throws. When
    /// nothing matches, a fault is written into the cleared outDom and an empty string is returned.
    /// </summary>
    public string GetPreferableVaultForFile(string fileId, System.Xml.XmlDocument outDom)
    {
        if (string.IsNullOrEmpty(fileId))
        {
            throw new ArgumentNullException("fileId");
        }

        string resultVaultId = string.Empty;
        outDom.RemoveAll();
        InnovatorDatabase db = _database.InnDatabase;
        var parameters = new InnovatorDBCommandParameterCollection
        {
            { "@userId", InnovatorDataType.String, _logonUserInfo.ArasUserId },
            { "@fileId", InnovatorDataType.String, fileId },
        };

        // is_default is 1 only for the user's default vault, so sorting it descending puts that
        // vault first. Example: with the file in A (sort_order 2) and B (sort_order 1), a default
        // of A gives A; if the default is neither, B wins.
        var sqlCommand = "SELECT TOP 1 [vault].id, (CASE "
                         + "\tWHEN [vault].id = (SELECT default_vault FROM [USER] WHERE id = @userId) THEN 1 "
                         + "\tELSE 0 END) is_default "
                         + "FROM " + db.GetTableName("Vault") + " [vault] "
                         + "\tinner join " + db.GetTableName("Located") + " [located] on [located].RELATED_ID = [vault].id "
                         + "\tinner join " + db.GetTableName("File") + " [file] on [file].id = [located].source_id "
                         + "WHERE [file].id = @fileId "
                         + "ORDER BY is_default desc, [located].sort_order ";

        IInnovatorDataSet dataSet = db.ExecuteSelectCommand(sqlCommand, parameters);

        if (dataSet.Eof)
        {
            Soap.SetErrorMessage(outDom, FaultCodes.Aras_GeneralServerFault, _errorLookup.Lookup("NoDefaultVaultFound"), "The user does not have a default vault set.");
        }
        else
        {
            resultVaultId = dataSet.GetValue<string>("id");
        }

        return resultVaultId;
    }

    /// <summary>
    /// The vault comes from the item's Located related_id, either a nested Item's id or the plain
    /// text; otherwise it comes from GetPreferableVaultForFile. tempOutDom is shared as the output
    /// document of every step below.
    /// </summary>
    public VaultInfo FixFileLocated(System.Xml.XmlElement item)
    {
        var tempOutDom = BaseXml.CreateNewXMLDocument();

        System.Xml.XmlNode vaultNode = item.SelectSingleNode("Relationships/Item[@type='Located']/related_id");
        string vaultId;
        if (vaultNode != null)
        {
            var vaultIdElement = (System.Xml.XmlElement)vaultNode.SelectSingleNode("Item");
            // A nested Item without an id attribute gives an empty vault id, because GetAttribute
            // returns an empty string, not null, for a missing attribute.
            vaultId = vaultIdElement?.GetAttribute("id") ?? vaultNode.InnerText;
        }
        else
        {
            vaultId = GetPreferableVaultForFile(item.GetAttribute("id"), tempOutDom);
        }

        var fileId = item.GetAttribute("id");
        GetAllLocatedOfTheFile(fileId, tempOutDom);

        if (Soap.HasAnyFault(tempOutDom))
        {
            throw new InnovatorServerException(tempOutDom);
        }

        System.Xml.XmlDocument inDom = null;
        System.Xml.XmlNodeList locateds = tempOutDom.SelectNodes("//Item[@type='Located']");
        var hasLocated = false;
        // Keeps the first Located whose vault matches and deletes every other one, including later
        // duplicates for the same vault. Example: rows for A, B and A with vault A keep the first
        // A and delete B and the second A.
        foreach (System.Xml.XmlNode locatedNode in locateds)
        {
            System.Xml.XmlNode relatedNode = locatedNode.SelectSingleNode("related_id");
            var relatedElement = (System.Xml.XmlElement)relatedNode.SelectSingleNode("Item");
            var currentVaultId = relatedElement?.GetAttribute("id") ?? relatedNode.InnerText;
            if (string.Compare(currentVaultId, vaultId, StringComparison.Ordinal) != 0 || hasLocated)
            {
                // The Located id is XML-escaped before it is placed in the attribute, and each
                // delete gets its own request and output documents.
                string inMsg = string.Format(System.Globalization.CultureInfo.InvariantCulture, "<Item type='Located' action='delete' id='{0}'/>", System.Security.SecurityElement.Escape(((System.Xml.XmlElement)locatedNode).GetAttribute("id")));
                inDom = BaseXml.CreateNewXMLDocument();
                inDom.LoadXml(inMsg);
                var deleteOutDom = BaseXml.CreateNewXMLDocument();
                _deleteItem.DeleteItem(inDom, deleteOutDom);
                // A failed delete throws at once, ending the loop.
                if (Soap.HasAnyFault(deleteOutDom))
                {
                    throw new InnovatorServerException(deleteOutDom);
                }
            }
            else
            {
                hasLocated = true;
            }
        }

        // Located rows are read again to see whether a matching one survived the loop.
        GetAllLocatedOfTheFile(fileId, tempOutDom);

        if (Soap.HasAnyFault(tempOutDom))
        {
            throw new InnovatorServerException(tempOutDom);
        }

        locateds = tempOutDom.SelectNodes("//Item[@type='Located']");
        // With no rows left, either none existed or none matched, so one Located linking the file
        // to the chosen vault is added.
        if (locateds == null || locateds.Count == 0)
        {
            string inMsg = string.Format(System.Globalization.CultureInfo.InvariantCulture, "<Item type='Located' action='add'><source_id>{0}</source_id><related_id>{1}</related_id></Item>", System.Security.SecurityElement.Escape(fileId), System.Security.SecurityElement.Escape(vaultId));
            inDom = BaseXml.CreateNewXMLDocument();
            inDom.LoadXml(inMsg);
            _addItem.AddItem(inDom, tempOutDom);
            if (Soap.HasAnyFault(tempOutDom))
            {
                throw new InnovatorServerException(tempOutDom);
            }
        }

        // The result comes from the cache, so an empty vault id returns null.
        return _cacheVaultServer.GetVaultInfo(vaultId);
    }

    /// <summary>
    /// Fetches the file's Located items with only file_version and related_id selected. fileId is
    /// escaped into the element text, and the results or a fault land in outDom.
    /// </summary>
    private void GetAllLocatedOfTheFile(string fileId, System.Xml.XmlDocument outDom)
    {
        var inDom = BaseXml.CreateNewXMLDocument();
        inDom.LoadXml("<Item type='Located' action='get' select='file_version, related_id'>" +
                      "<source_id>" + System.Security.SecurityElement.Escape(fileId) + "</source_id></Item>");
        _getItem.GetItem(inDom, outDom);
    }
}
