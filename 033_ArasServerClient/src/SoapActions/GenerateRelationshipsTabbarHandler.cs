/*
 * Builds the relationship tab bar XML for an item type and places it under the SOAP borders
 * element of the output document. A "Parameters" tab comes first when the item type's class
 * structure has more than one item. After it comes one tab per relationship type that passes three
 * filters: it is not hidden everywhere, it is not named "Workflow", and it has no "tab view"
 * HIDE_IN row. Mutually exclusive tabs, read from the EXCLUSION table, get `exclusions` children.
 * Those tabs also get relationship counts when the request names an item id. An XSLT pass then
 * sorts the tabs by sort_order. Any exception raised during that final step becomes a SOAP fault.
 */
using Aras.Mediator;
using Aras.Server.Client.Abstractions.Internal;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Xsl;

namespace Aras.Server.Client.SoapActions;

/// <summary>
/// Defines a real implementation of an action that gets information about relationship tabs
/// and prepares Xml-document to send it to client.
/// </summary>
internal sealed class GenerateRelationshipsTabbarHandler : IActionHandler<GenerateRelationshipsTabbar>
{
    #region Fields

    private readonly ICacheItemType _cacheItemType;
    private readonly ICacheRelationshipType _cacheRelationshipType;
    private readonly IDatabase _database;
    private readonly IErrorLookup _errorLookup;

    /// <summary>
    /// A relationship type with exactly this name, compared ordinally and case-sensitively, never
    /// becomes a tab.
    /// </summary>
    private const string WorkflowRelTypeName = "Workflow";

    #endregion

    #region Properties

    #endregion

    #region Constructors

    public GenerateRelationshipsTabbarHandler(
        ICacheItemType cacheItemType,
        ICacheRelationshipType cacheRelationshipType,
        IDatabase database,
        IErrorLookup errorLookup)
    {
        _cacheItemType = cacheItemType;
        _cacheRelationshipType = cacheRelationshipType;
        _database = database;
        _errorLookup = errorLookup;
    }

    #endregion

    #region Methods

    public void Invoke(GenerateRelationshipsTabbar action)
    {
        var OutDom = action.OutDom;

        XmlElement RequestItmElm = Soap.GetNotNullRequestItem(action.InDom, _errorLookup);

        // May be empty; relationship counts are only queried when this id is non-empty.
        string id = RequestItmElm.GetAttribute("id");

        // ItmTypeName receives the item type's Id, not its name, and that Id is the key passed to
        // GetRelTypesList below.
        ItemTypeInfo ItmType = _cacheItemType.GetItemType(RequestItmElm);
        string ItmTypeName = ItmType.Id;

        // A class structure with two or more items gets the Parameters tab. With zero or one item,
        // the tab bar starts directly with relationship tabs.
        bool IsParamsTabAvailable = ItmType.ClassStructure.Items.Count > 1;

        var doc = BaseXml.CreateNewXMLDocument();
        doc.LoadXml("<tabbar/>");
        var tabbarElement = doc.DocumentElement;

        // Empty `tab` template; each tab, including Parameters, is a deep clone of it, so
        // attributes set on one clone never leak into another.
        var tabElement = doc.CreateElement("tab");

        if (IsParamsTabAvailable)
        {
            var paramsElement = (XmlElement)tabElement.CloneNode(true);
            paramsElement.SetAttribute("label", "Parameters");
            paramsElement.SetAttribute("id", "Parameters");
            _ = tabbarElement.AppendChild(paramsElement);
        }

        string hideInTableName = _database.InnDatabase.GetTableName("HIDE_IN");
        string hexcludeTableName = _database.InnDatabase.GetTableName("EXCLUSION");

        //do not show the relationship which has hide_in or HideInAll = view
        //or is the Workflow relationship

        string strSql;
        var ConnectionHandler = _database.InnDatabase;
        IInnovatorDataSet rs;
        var cmd = new InnovatorDBCommandParameterCollection();

        var relTypesAll = _cacheRelationshipType.GetRelTypesList(ItmTypeName, true);
        var relTypeIdsForHideInSql = new List<string>();

        // Generation the list of relTypeIds for request to HIDE_IN which should be updated for these specified relTypeIds only
        foreach (var relType in relTypesAll)
        {
            // Filtering happens in two passes: this loop applies the cached flags, and the HIDE_IN
            // query below removes ids that have a "tab view" row. Types with an empty SourceId are
            // dropped here and never become tabs.
            bool isCandidateForTabView = !relType.HideInAll && !string.Equals(relType.Name, WorkflowRelTypeName, StringComparison.Ordinal);

            if (isCandidateForTabView && !string.IsNullOrEmpty(relType.SourceId))
            {
                relTypeIdsForHideInSql.Add(relType.Id);
            }
        }

        string relTypeIdsForHideInFormattedStr = string.Empty;

        // Retrieve the exact information which assignments must be serched with tab view condution
        if (relTypeIdsForHideInSql.Count > 0)
        {
            string relTypeIdForHideInStr = string.Join(",", relTypeIdsForHideInSql);

            // On success the comma-joined ids are bound as @ids and the text to splice into the IN
            // clause comes back through the second ref argument. Any list the check rejects aborts
            // the whole request with ArgumentException.
            if (ConnectionHandler.IsIdListStandard(ref relTypeIdForHideInStr, "@ids", ref relTypeIdsForHideInFormattedStr))
            {
                cmd.Clear();
                _ = cmd.Add("@ids", InnovatorDataType.Text, relTypeIdForHideInStr);
            }
            else
            {
                throw new ArgumentException("Corrupted db. Non standard IDList=" + relTypeIdForHideInStr);
            }

            // Returns only the candidate ids that have a HIDE_IN row whose hide_in equals "tab
            // view"; those are the ones to drop.
            strSql = "SELECT r.id FROM " +
                ConnectionHandler.GetTableName("RelationshipType") +
                " r INNER JOIN " +
                hideInTableName +
                " h ON r.id=h.source_id WHERE r.id IN (" +
                relTypeIdsForHideInFormattedStr +
                ") AND h.hide_in=@hide_in";

            _ = cmd.Add("@hide_in", InnovatorDataType.String, "tab view");

            rs = ConnectionHandler.ExecuteSelectCommand(strSql, cmd);

            while (!rs.Eof)
            {
                // Example: candidates [A, B, C] with a "tab view" row for B leaves [A, C], so only
                // A and C get tabs.
                _ = relTypeIdsForHideInSql.Remove(rs.GetValue<string>(0));
                _ = rs.MoveNext();
            }
        }
        // Only relTypes without tab view HIDE_IN remain in relTypeIdsForHideInSql
        // and are shown in tabbar

        // Preparing the tab list
        foreach (var relType in relTypesAll)
        {
            // Tabs are appended in relTypesAll order here; the final XSLT step reorders them by
            // sort_order.
            if (relTypeIdsForHideInSql.Contains(relType.Id))
            {
                string fillLabel = relType.Label;
                // A null SortOrder becomes "0" so the numeric XSLT sort always has a value for
                // relationship tabs. The Parameters tab carries no sort_order attribute.
                string sort = relType.SortOrder != null ? Conversions.ToString(relType.SortOrder) : "0";

                if (string.IsNullOrEmpty(fillLabel))
                {
                    fillLabel = relType.Name;
                }

                var tabElm = (XmlElement)tabElement.CloneNode(true);
                tabElm.SetAttribute("id", relType.Id);
                tabElm.SetAttribute("label", fillLabel);
                tabElm.SetAttribute("sort_order", sort);
                tabElm.SetAttribute("type_name", relType.ItemTypeName);
                _ = tabbarElement.AppendChild(tabElm);
            }
        }//foreach

        // Preparing tab exclusion
        List<string> tableIdsList = new List<string>();
        // The id list is checked and bound again because cmd was cleared and now must hold only
        // the remaining visible ids.
        if (relTypeIdsForHideInSql.Count > 0)
        {
            string relTypeIdsForHideInStr = string.Join(",", relTypeIdsForHideInSql);

            relTypeIdsForHideInFormattedStr = string.Empty;

            if (_database.InnDatabase.IsIdListStandard(ref relTypeIdsForHideInStr, "@ids", ref relTypeIdsForHideInFormattedStr))
            {
                cmd.Clear();
                _ = cmd.Add("@ids", InnovatorDataType.Text, relTypeIdsForHideInStr);
            }
            else
            {
                throw new ArgumentException("Corrupted db. Non standard IDList=" + relTypeIdsForHideInStr);
            }

            // Both ends must be visible tabs, so an exclusion touching a hidden relationship type
            // is ignored.
            strSql = " SELECT source_id, related_id " +
                            " FROM " + hexcludeTableName +
                            " WHERE source_id IN (" + relTypeIdsForHideInFormattedStr + ")" +
                            " AND related_id IN (" + relTypeIdsForHideInFormattedStr + ")";

            rs = ConnectionHandler.ExecuteSelectCommand(strSql, cmd);

            // Collects every tab id that takes part in at least one exclusion, without duplicates,
            // in first-seen order; only these tabs later get relationships_in_db.
            List<string> tabIdsList = new List<string>();

            if (!rs.Eof)
                while (!rs.Eof)
                {
                    string sourceId = rs.GetValue<string>("source_id");
                    string relatedId = rs.GetValue<string>("related_id");

                    //collect all tab ids
                    if (!tabIdsList.Contains(sourceId))
                        tabIdsList.Add(sourceId);

                    if (!tabIdsList.Contains(relatedId))
                        tabIdsList.Add(relatedId);

                    // The second pass swaps the ids, so each row makes the exclusion two-way.
                    // Example: row (A, B) adds exclude_tab id=A under tab B, then exclude_tab id=B
                    // under tab A.
                    for (int d = 0; d <= 1; d++)
                    {
                        if (d == 1)
                        {
                            string id_tmp = relatedId;
                            relatedId = sourceId;
                            sourceId = id_tmp;
                        }
                        // Reuses the tab's `exclusions` child if one exists, otherwise creates it,
                        // so several rows for one tab share a single container.
                        XmlNode excludeLevel = (XmlNode)tabbarElement.SelectSingleNode("tab[@id='" + relatedId + "']/exclusions");
                        if (excludeLevel is null)
                        {
                            excludeLevel = tabbarElement.SelectSingleNode("tab[@id='" + relatedId + "']").AppendChild(doc.CreateElement("exclusions"));
                        }
                        XmlElement excludeTabElement = doc.CreateElement("exclude_tab");
                        excludeTabElement.SetAttribute("id", sourceId);
                        _ = excludeLevel.AppendChild(excludeTabElement);
                    }

                    _ = rs.MoveNext();
                }

            //Preparing the number of relationships in DB for tab (DEF-9576)
            if (!string.IsNullOrEmpty(id) && tabIdsList.Count > 0)
            {
                // Builds one "SELECT COUNT(*) ... WHERE source_id=@id" per exclusion tab against
                // that relationship type's instance table. The selects are joined with UNION ALL
                // in tabIdsList order.
                var tabIndexesStr = new System.Text.StringBuilder();

                for (int i = 0; i < tabIdsList.Count; i++)
                {
                    for (int j = 0; j < relTypesAll.Count; j++)
                    {
                        var relType = relTypesAll[j];
                        if (Operators.CompareString(tabIdsList[i], relType.Id, false) == 0)
                        {
                            if (tabIndexesStr.Length > 0)
                            {
                                _ = tabIndexesStr.Append(" UNION ALL ");
                            }
                            _ = tabIndexesStr.Append("SELECT COUNT(*) FROM ");
                            _ = tabIndexesStr.Append(_database.InnDatabase.GetTableName(relType.InstanceData));
                            _ = tabIndexesStr.Append(" WHERE source_id=@id");
                        }
                    }
                }

                cmd.Clear();
                _ = cmd.Add("@id", InnovatorDataType.Id, id);
                rs = ConnectionHandler.ExecuteSelectCommand(tabIndexesStr.ToString(), cmd);

                // Result rows are read back positionally: the n-th row's count is written to the
                // tab whose id is tabIdsList[n]. Example: tabIdsList [A, B] and rows 3, 0 give A
                // relationships_in_db="3" and B "0".
                int i_tmp = 0;
                while (!rs.Eof)
                {
                    ((XmlElement)tabbarElement.SelectSingleNode("tab[@id='" + tabIdsList[i_tmp] + "']")).SetAttribute("relationships_in_db", Conversions.ToInteger(rs[0]).ToString(CultureInfo.InvariantCulture));
                    i_tmp++;
                    _ = rs.MoveNext();
                }
            }
        }

        // HIDE_IN Relationship Grid too
        //Sort tabs according to sort_order
        try
        {
            // The stylesheet copies each `tab` element whole, including any exclusions, ordered by
            // numeric sort_order. DTD processing is prohibited on the reader that loads it.
            var xslt = new XslCompiledTransform();

            using (var xtr = new XmlTextReader(
                new StringReader("<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>" +
                "<xsl:template match='/tabbar'>" + " <tabbar>" +
                " <xsl:apply-templates select='tab'>" +
                  "   <xsl:sort data-type='number' select='@sort_order'/>" +
                " </xsl:apply-templates>" + " </tabbar>" +
                "</xsl:template>" +
                "<xsl:template match='tab'>" +
                " <xsl:copy-of select='.'/>" +
                "</xsl:template>" +
                "</xsl:stylesheet>"
                )
                )
            {
                DtdProcessing = System.Xml.DtdProcessing.Prohibit
            })
            {
                xslt.Load(xtr, null, null);
            }

            using (var sw = new System.IO.StringWriter(CultureInfo.InvariantCulture))
            {
                //perform xslt transformation
                xslt.Transform(tabbarElement.OwnerDocument.CreateNavigator(), null, sw);
                // The sorted output replaces the working document, so the node imported below is
                // the sorted tabbar.
                doc.LoadXml(sw.ToString());

                // add new elements to tab sets
                XmlElement tabSets = Soap.MakeBordersImplementation(OutDom);

                _ = tabSets.AppendChild(OutDom.ImportNode(doc.DocumentElement, true));

            }
        }
        catch (Exception exc)
        {
            // Only failures inside the try block land here, including ones from
            // MakeBordersImplementation and ImportNode. Database errors earlier in the method
            // propagate to the caller.
            string errorLocale = _errorLookup.Lookup("GenerateRelationshipsTabbar_InternalError");
            Soap.SetErrorMessage(OutDom, FaultCodes.Aras_GeneralServerFault, errorLocale, "Xsl transformation failed: " + exc.Message);
        }
    }
    #endregion
}
