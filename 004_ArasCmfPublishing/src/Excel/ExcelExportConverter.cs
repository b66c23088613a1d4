/*
 * Builds an Excel workbook for a document and returns the uploaded file's item ids. A license is
 * consumed first. The document id, type name and user name come from the task's JSON user data.
 * The document editor supplies spreadsheet data and export settings. A template file is taken from
 * the vault or from an embedded blank workbook. ExcelExport fills that file, and the same file is
 * then uploaded through the VaultManager that downloaded it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aras.Cmf.Publishing.Core;
using Aras.ConversionFramework.Converter;
using Aras.ConversionFramework.Utilities;
using Aras.IOM;
using Newtonsoft.Json;
using System.IO;
using System.Reflection;

namespace Aras.Cmf.Publishing.Excel
{
    public class ExcelExportConverter : IConverter
    {
        /// <summary>
        /// Feature name passed to ConsumeLicense before any other work in Convert.
        /// </summary>
        private const string FeatureName = "Aras.CMFExportToExcel";

        public void Dispose()
        {
        }

        /// <summary>
        /// Runs entirely inside one VaultManager scope, so the template download and the result
        /// upload share one connection and temp folder.
        /// </summary>
        public IList<FileConversionResult> Convert(ConversionContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            Innovator cmfInn = IomFactory.CreateInnovator(context.Connection);
            cmfInn.ConsumeLicense(FeatureName);

            // User data must be a flat JSON object of string values; a missing key makes the
            // dictionary indexer below throw KeyNotFoundException.
            var userData = JsonConvert.DeserializeObject<Dictionary<string, string>>(context.ConversionTask.UserData);
            string documentId = userData["documentId"];
            string documentTypeName = userData["documentTypeName"];
            string username = userData["username"];

            using (var vaultManager = new VaultManager(context.Connection, context.ConversionTempFolder))
            {
                var documentEditor = new DocumentEditorExcel(cmfInn);
				// The third argument is passed as null; the call supplies both the spreadsheet
				// data and the settings used below.
				var exportViewData = documentEditor.GetExportViewData(documentTypeName, documentId, null);
                // Adds the requesting user's name as a custom property before the settings reach
                // the export.
                exportViewData.ExcelExportSettings.CustomProperties["Aras Document Publisher Name"] = username;
                var templateFileId = exportViewData.ExcelExportSettings.TemplateFileId;

                FileInfo excelTemplateFile = GetExcelTemplateFile(context.ConversionTempFolder, templateFileId, vaultManager);
                var excelExport = new ExcelExport(vaultManager);
                // The exporter gets the template's path, and that same FileInfo is uploaded next,
                // so the exported content is stored in the template copy.
                excelExport.Export(excelTemplateFile.FullName, exportViewData.SpreadsheetData, exportViewData.ExcelExportSettings);

                IDictionary<FileInfo, string> itemIdByFile = vaultManager.UploadFiles(new List<FileInfo> { excelTemplateFile });
                // Each uploaded file becomes one result holding its vault item id, with "Excel" as
                // the second argument.
                return itemIdByFile.Select(file => new FileConversionResult(file.Value, "Excel")).ToList();
            }
        }

        /// <summary>
        /// An empty or null template id selects the embedded blank workbook; otherwise the vault
        /// file is downloaded into the temp folder.
        /// </summary>
        private static FileInfo GetExcelTemplateFile(string conversionTempFolder, string fileId, VaultManager vaultManager)
        {
            if (string.IsNullOrEmpty(fileId))
            {
                // Writes the embedded workbook to a fixed "report.xlsx" in the temp folder,
                // replacing any file of that name there.
                string filePath = Path.Combine(conversionTempFolder, "report.xlsx");

                var assembly = Assembly.GetExecutingAssembly();
                var resourceName = "Aras.Cmf.Publishing.Excel.blank.xlsx";

                using (var stream = assembly.GetManifestResourceStream(resourceName))
                using (var file = File.Create(filePath))
                {
                    stream.CopyTo(file);
                }

                return new FileInfo(filePath);
            }
            else
            {
                // The returned dictionary is keyed by file id, so the id just requested picks out
                // the downloaded file.
                return vaultManager.DownloadFiles(new List<string> { fileId })[fileId];
            }
        }
    }
}
