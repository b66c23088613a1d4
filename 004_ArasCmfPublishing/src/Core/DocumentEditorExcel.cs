/*
 * Builds the views and Excel export settings used to preview a document as a spreadsheet, by
 * querying through Aras IOM the content type linked to the document's item type. GetViews first
 * looks for an Excel export configuration on that content type. It turns each worksheet
 * configuration into a View and a SpreadsheetExportSetting that share the tabular view id. If no
 * configuration exists, GetDefaultViews builds one sheet per tabular view linked to the content
 * type, with fixed settings. SetCustomProperties copies the document's id, name, major revision
 * and generation into the export's custom property dictionary.
 */
using Aras.IOM;
using System.Collections.Generic;
using System.Globalization;
using System.Security;

namespace Aras.Cmf.Publishing.Core
{
    /// <summary>
    /// Document editor for Excel spreadsheet preview.
    /// </summary>
    internal class DocumentEditorExcel : DocumentEditorBase
    {
        /// <summary>
        /// Document editor for Excel spreadsheet preview constructor.
        /// </summary>
        /// <param name="innovator">The <see cref="Innovator"/> instance.</param>
        public DocumentEditorExcel(Innovator innovator) : base(innovator)
        {
        }

        /// <inheritdoc/>
        protected override ViewSettings GetViews(string documentId, string itemTypeId, List<string> tabularViewIdsList)
        {
            string amlString = @"<AML>
	<Item type='cmf_ContentType' action='get' select='id'>
		<linked_item_type>{0}</linked_item_type>
		<Relationships>
			<Item type='cmf_ContentTypeExportRel' action='get' select='id, related_id'>
			<related_id>
				<Item type ='cmf_ContentTypeExportToExcel' action='get' select='id, name, template_file'>
					<Relationships>
						<Item type='cmf_ExportToExcelViewConfig' action='get' select='id, include_header, starting_row_number, tabular_view, use_style_settings, worksheet_name'/>
					</Relationships>
				</Item>
			</related_id>
			</Item>
		</Relationships>
	</Item>
</AML>";
            // The item type id is XML-escaped before it goes into element text, so characters such
            // as < or & cannot break the AML.
            string conversionAmlString = string.Format(CultureInfo.InvariantCulture, amlString, SecurityElement.Escape(itemTypeId));
            Item conversionItem = Innovator.applyAML(conversionAmlString);
            Item excelConversionItem = conversionItem.getItemsByXPath($"{Item.XPathResult}/Item[@type='cmf_ContentType']/Relationships/Item[@type='cmf_ContentTypeExportRel']/related_id/Item[@type='cmf_ContentTypeExportToExcel']");
            // An empty result means either no content type matched or the content type has no
            // Excel export item linked.
            if (excelConversionItem.getItemCount() == 0)
            {
                return GetDefaultViews(documentId, itemTypeId);
            }

            string templateFileId = excelConversionItem.getProperty("template_file");
            ExcelExportSettings excelExportSettings = new ExcelExportSettings()
            {
                TemplateFileId = templateFileId
            };

            // Each view configuration row becomes one worksheet, and views and
            // SpreadsheetExportSettings are filled in the same loop so that index i in both refers
            // to the same tabular view.
            Item excelViewConfigItems = excelConversionItem.getRelationships("cmf_ExportToExcelViewConfig");
            int excelViewConfigItemCount = excelViewConfigItems.getItemCount();
            List<View> views = new List<View>();
            for (int i = 0; i < excelViewConfigItemCount; i++)
            {
                Item excelViewConfigItem = excelViewConfigItems.getItemByIndex(i);
                string worksheetName = excelViewConfigItem.getProperty("worksheet_name");
                // int.Parse throws if starting_row_number is empty or not numeric; a stored "3"
                // gives FirstRow 3.
                int startingRowNumber = int.Parse(excelViewConfigItem.getProperty("starting_row_number"), CultureInfo.InvariantCulture);
                Item tabularView = excelViewConfigItem.getPropertyItem("tabular_view");

                // docTypeId takes the id from the top-level query result, the content type, rather
                // than from the Excel export item.
                View view = new View()
                {
                    id = tabularView.getID(),
                    docTypeId = conversionItem.getID(),
                    itemId = documentId
                };
                // Header and style flags count as set only on the exact value "1": include_header
                // "1" gives SkipHeaders false, while any other value, including empty, gives true.
                SpreadsheetExportSetting spreadsheetExportSetting = new SpreadsheetExportSetting()
                {
                    SpreadsheetName = worksheetName,
                    FirstRow = startingRowNumber,
                    SkipHeaders = excelViewConfigItem.getProperty("include_header") != "1",
                    UseStyles = excelViewConfigItem.getProperty("use_style_settings") == "1",
                    ViewId = tabularView.getID()
                };

                excelExportSettings.SpreadsheetExportSettings.Add(spreadsheetExportSetting);
                views.Add(view);
            }

            return new ViewSettings()
            {
                viewCollection = views,
                excelExportSettings = excelExportSettings
            };
        }

        private ViewSettings GetDefaultViews(string documentId, string itemTypeId)
        {
            // One AML request runs two gets: the tabular views related to the content type through
            // cmf_ContentTypeView, selected by a SQL where subquery, and the content type itself.
            const string amlString = @"<AML>
				<Item type=""cmf_TabularView"" action=""get"" select=""name"" where=""[CMF_TABULARVIEW].id in(SELECT [RELATED_ID] FROM [cmf_ContentTypeView] WHERE source_id =(SELECT ID FROM[cmf_ContentType] WHERE[LINKED_ITEM_TYPE] = '{0}'))""/>
				<Item type=""cmf_ContentType"" where=""[cmf_ContentType].[LINKED_ITEM_TYPE] = '{0}'""/>
			</AML>";
            // Doubling single quotes keeps the id inside the SQL string literals of both where
            // clauses, and the XML escape keeps the quoted attribute values valid.
            string safeItemTypeId = SecurityElement.Escape(itemTypeId?.Replace("'", "''"));
            string conversionAmlString = string.Format(CultureInfo.InvariantCulture, amlString, safeItemTypeId);
            Item conversionItem = Innovator.applyAML(conversionAmlString);
            Item contentTypeItem = conversionItem.getItemsByXPath($"{Item.XPathResult}/Item[@type='cmf_ContentType']");
            if (contentTypeItem.getItemCount() == 0)
            {
                // With no content type there is nothing to preview, so callers must handle a null
                // result here.
                return null;
            }

            string contentTypeId = contentTypeItem.getID();
            ExcelExportSettings excelExportSettings = new ExcelExportSettings()
            {
                TemplateFileId = string.Empty
            };

            Item tabularViewItems = conversionItem.getItemsByXPath($"{Item.XPathResult}/Item[@type='cmf_TabularView']");
            int tabularViewCount = tabularViewItems.getItemCount();
            List<View> views = new List<View>();
            for (int i = 0; i < tabularViewCount; i++)
            {
                Item tabularViewItem = tabularViewItems.getItemByIndex(i);
                string viewId = tabularViewItem.getID();
                string name = tabularViewItem.getProperty("name");
                // Default sheets are named after their view, start at row 1, include headers and
                // use styles.
                const int startingRowNumber = 1;

                View view = new View()
                {
                    id = viewId,
                    docTypeId = contentTypeId,
                    itemId = documentId,
                    name = name
                };
                SpreadsheetExportSetting spreadsheetExportSetting = new SpreadsheetExportSetting()
                {
                    SpreadsheetName = name,
                    FirstRow = startingRowNumber,
                    SkipHeaders = false,
                    UseStyles = true,
                    ViewId = viewId
                };

                excelExportSettings.SpreadsheetExportSettings.Add(spreadsheetExportSetting);
                views.Add(view);
            }

            return new ViewSettings()
            {
                viewCollection = views,
                excelExportSettings = excelExportSettings
            };
        }

        /// <inheritdoc/>
        protected override void SetCustomProperties(Item document, ExportViewData exportViewData)
        {
            // Delegates to the static overload, writing into the dictionary held by the export
            // data's Excel settings.
            SetCustomProperties(exportViewData.ExcelExportSettings.CustomProperties, document);
        }

        private static void SetCustomProperties(Dictionary<string, string> customProperties, Item document)
        {
            string id = document.getID();
            string name = document.getProperty("name");
            string majorRev = document.getProperty("major_rev");
            string generation = document.getProperty("generation");

            // Indexer assignment overwrites any existing entry with the same key, where Add would
            // throw on a duplicate.
            customProperties["Aras Document ID"] = id;
            customProperties["Aras Document Name"] = name;
            customProperties["Aras Document Revision"] = majorRev;
            customProperties["Aras Document Version"] = generation;
        }
    }
}
