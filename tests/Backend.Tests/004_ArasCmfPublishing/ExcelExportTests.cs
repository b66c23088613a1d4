/*
 * Tests the converter that exports a document's tabular views to an Excel workbook and uploads it,
 * and also the workbook writer on its own. For the converter tests, a SoapServer plays the server:
 * Answer picks a canned reply from the SOAP action and the type of the first Item in the request
 * body. An HttpListener plays the vault, serving fixed bytes for downloads and recording the
 * bodies of uploads. Convert logs in and runs the converter in the test's temporary folder, where
 * report.xlsx ends up; Cells and Merges read a named sheet back. The Export tests skip the server:
 * they build the grid model by hand and write it into a copy of the blank workbook embedded in the
 * export assembly.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using Aras.Cmf.Publishing.Core;
using Aras.Cmf.Publishing.Excel;
using Aras.ConversionFramework.Converter;
using Aras.ConversionFramework.Utilities;
using Aras.IOM;
using Backend.Tests.CmfPublicApi;
using Backend.Tests.Support;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.Extensions.Logging.Abstractions;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;
using Xdr = DocumentFormat.OpenXml.Drawing.Spreadsheet;

namespace Backend.Tests.CmfPublishing
{
    /// <summary>
    /// The collection shares InnovatorServerHost with other test classes and keeps them from
    /// running at the same time. These tests don't take the host; AddSpecDocument is given it by
    /// its callers.
    /// </summary>
    [Collection(nameof(InnovatorServerHost))]
    public class ExcelExportTests : IDisposable
    {
        /// <summary>
        /// A minimal conversion task; Convert sets only UserData. Because this class is named Task,
        /// the vault's background loop has to spell out System.Threading.Tasks.Task.
        /// </summary>
        private sealed class Task : IConversionTask
        {
            public string FileID { get; set; }
            public string UserData { get; set; }
        }

        /// <summary>Plays the vault on 127.0.0.1: a GET gets the content, a POST (an upload) is kept and answered with File NEW1.</summary>
        private sealed class Vault : IDisposable
        {
            /// <summary>
            /// Each Vault owns its own listener; Dispose closes it, which also ends the background
            /// loop.
            /// </summary>
            private readonly HttpListener _listener = new();

            public Vault(byte[] content)
            {
                // Binding to port 0 makes the system pick a free port. The probe is stopped so
                // that the HttpListener can take that port under the /vault/ prefix.
                using (var probe = new TcpListener(IPAddress.Loopback, 0))
                {
                    probe.Start();
                    Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/vault/";
                    probe.Stop();
                }
                _listener.Prefixes.Add(Url);
                _listener.Start();
                // Fire-and-forget loop that answers one request at a time. When Dispose closes the
                // listener, GetContextAsync throws and the loop returns.
                _ = System.Threading.Tasks.Task.Run(async () =>
                {
                    while (_listener.IsListening)
                    {
                        HttpListenerContext context;
                        try { context = await _listener.GetContextAsync(); }
                        catch (Exception) { return; }
                        // Every GET receives the same bytes that were given to the constructor.
                        byte[] reply = content;
                        if (context.Request.HttpMethod == "POST")
                        {
                            // Latin1 maps each byte to exactly one char, so a multipart upload
                            // that holds binary workbook bytes still reads back completely, and
                            // its filename element can be searched as text.
                            Uploads.Enqueue(new StreamReader(context.Request.InputStream, Encoding.Latin1).ReadToEnd());
                            // The upload is answered as a File item with id NEW1, which is the
                            // FileID the conversion result is expected to report.
                            reply = Encoding.UTF8.GetBytes("<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"><SOAP-ENV:Body><Result><Item type=\"File\" id=\"NEW1\"/></Result></SOAP-ENV:Body></SOAP-ENV:Envelope>");
                        }
                        context.Response.OutputStream.Write(reply, 0, reply.Length);
                        context.Response.Close();
                    }
                });
            }

            public string Url { get; }
            public ConcurrentQueue<string> Uploads { get; } = new();
            public void Dispose() => _listener.Close();
        }

        /// <summary>
        /// Content type CT1 for item type IT1. Element Doc_Section (E1) holds Doc_Title. Element
        /// Doc_Step (E2) is a child of E1 and holds Doc_Text and the date Doc_Due. The columns of
        /// view TV1 are listed C1, C3, C2 on purpose, so only col_order can produce the header
        /// order Title, Step, Due.
        /// </summary>
        private const string Meta =
            "<Item type='cmf_ContentType' id='CT1'><linked_item_type name='Doc'>IT1</linked_item_type><Relationships>"
            + "<Item type='cmf_ElementType' id='E1'><keyed_name>Doc_Section</keyed_name><Relationships>"
            + "<Item type='cmf_PropertyType' id='P1'><keyed_name>Doc_Title</keyed_name><data_type>string</data_type><generated_type>GT1</generated_type></Item>"
            + "</Relationships></Item>"
            + "<Item type='cmf_ElementType' id='E2'><keyed_name>Doc_Step</keyed_name><parent>E1</parent><Relationships>"
            + "<Item type='cmf_PropertyType' id='P2'><keyed_name>Doc_Text</keyed_name><data_type>string</data_type><generated_type>GT2</generated_type></Item>"
            + "<Item type='cmf_PropertyType' id='P3'><keyed_name>Doc_Due</keyed_name><data_type>date</data_type><generated_type>GT3</generated_type></Item>"
            + "</Relationships></Item></Relationships></Item>"
            + "<Item type='cmf_TabularView' id='TV1'><Relationships>"
            + "<Item type='cmf_TabularViewColumn' id='C1'><id>C1</id><property>P1</property><header>Title</header><col_order>1</col_order></Item>"
            + "<Item type='cmf_TabularViewColumn' id='C3'><id>C3</id><property>P3</property><header>Due</header><col_order>3</col_order></Item>"
            + "<Item type='cmf_TabularViewColumn' id='C2'><id>C2</id><property>P2</property><header>Step</header><col_order>2</col_order></Item>"
            + "</Relationships></Item>";

        // One section R1 with two steps; R3 sorts first and alone has a due date.
        private const string Elements =
            "<Item type='Doc' id='D1'><Relationships>"
            + "<Item type='Doc_Section' id='S1'><reference_id>R1</reference_id><sort_order>1</sort_order></Item>"
            + "<Item type='Doc_Step' id='S2'><reference_id>R2</reference_id><parent_reference_id>R1</parent_reference_id><sort_order>2</sort_order></Item>"
            + "<Item type='Doc_Step' id='S3'><reference_id>R3</reference_id><parent_reference_id>R1</parent_reference_id><sort_order>1</sort_order></Item>"
            + "<Item type='Doc_Title' id='X1' typeId='GT1'><element_reference_id>R1</element_reference_id><value>Intro</value></Item>"
            + "<Item type='Doc_Text' id='X2' typeId='GT2'><element_reference_id>R2</element_reference_id><value>Second</value></Item>"
            + "<Item type='Doc_Text' id='X3' typeId='GT2'><element_reference_id>R3</element_reference_id><value>First</value></Item>"
            + "<Item type='Doc_Due' id='X4' typeId='GT3'><element_reference_id>R3</element_reference_id><value>2024-01-02T00:00:00</value></Item>"
            + "</Relationships></Item>";

        private const string Fault = "<SOAP-ENV:Fault xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"><faultcode>SOAP-ENV:Server</faultcode><faultstring>{0}</faultstring></SOAP-ENV:Fault>";

        /// <summary>
        /// A unique folder for each test instance, created in the constructor and removed in
        /// Dispose.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public ExcelExportTests() => Directory.CreateDirectory(_folder);

        public void Dispose() => Directory.Delete(_folder, true);

        /// <summary>The server's replies for a document D1 of type Doc; exportConfig is the cmf_ContentTypeExportToExcel item, or null for none.</summary>
        private static string Answer(string action, XmlDocument body, string vaultUrl, string exportConfig, string imageName = null, string elements = Elements)
        {
            // The first Item anywhere in the body decides the reply; when there is none, type is
            // null and only the action-based arms or the default arm can match.
            var item = (XmlElement)body.SelectSingleNode("//Item");
            string type = item?.GetAttribute("type");
            // The arms are tried in order. A Doc request without Relationships asks for the
            // document's header (name, revision, generation); one with Relationships asks for its
            // elements. cmf_ContentType with select='id' asks for the export setting, and with a
            // null exportConfig the reply is empty. Any other request, such as the metadata query,
            // is answered with Meta.
            return action switch
            {
                "ValidateUser" => "<Result><id>U1</id></Result>",
                "ConsumeLicense" => "<Result>1</Result>",
                _ when type == "User" => "<Result><Item type='User' id='U1'><default_vault>V1</default_vault></Item></Result>",
                _ when type == "Vault" => $"<Result><Item type='Vault' id='V1'><vault_url>{vaultUrl}</vault_url></Item></Result>",
                _ when type == "File" => $"<Result><Item type='File' id='IMG1'><filename>{imageName}</filename><Relationships><Item type='Located'><related_id>V1</related_id></Item></Relationships></Item></Result>",
                _ when type == "Doc" && item["Relationships"] == null => "<Result><Item type='Doc' id='D1' typeId='IT1'><name>Spec</name><major_rev>A</major_rev><generation>3</generation></Item></Result>",
                _ when type == "Doc" => $"<Result>{elements}</Result>",
                _ when type == "cmf_ContentType" && item.GetAttribute("select") == "id" => exportConfig == null ? "<Result/>"
                    : $"<Result><Item type='cmf_ContentType' id='CT1'><Relationships><Item type='cmf_ContentTypeExportRel'><related_id>{exportConfig}</related_id></Item></Relationships></Item></Result>",
                _ when type == "cmf_TabularView" => "<Result><Item type='cmf_TabularView' id='TV1'><name>Steps view</name></Item><Item type='cmf_ContentType' id='CT1'/></Result>",
                _ => $"<Result>{Meta}</Result>",
            };
        }

        /// <summary>
        /// The user data names document D1 of type Doc and the publisher name that ends up in the
        /// custom properties. The context's folder is where the converter writes report.xlsx.
        /// </summary>
        private IList<FileConversionResult> Convert(SoapServer server)
        {
            var connection = new HttpServerConnection(server.Url, "Main", "admin", "secret", null, null);
            connection.Login();
            using var converter = new ExcelExportConverter();
            var task = new Task { UserData = "{\"documentId\":\"D1\",\"documentTypeName\":\"Doc\",\"username\":\"Jane\"}" };
            return converter.Convert(new ConversionContext(connection, task, NullLogger.Instance, _folder));
        }

        /// <summary>
        /// Keys cells by reference, such as "B2". Single throws unless exactly one sheet has the
        /// name, and ToDictionary throws if a reference appears twice.
        /// </summary>
        internal static Dictionary<string, Cell> Cells(WorkbookPart workbook, string sheetName)
        {
            var sheet = workbook.Workbook.Sheets.Elements<Sheet>().Single(s => s.Name == sheetName);
            return ((WorksheetPart)workbook.GetPartById(sheet.Id)).Worksheet.Descendants<Cell>().ToDictionary(c => c.CellReference.Value);
        }

        /// <summary>
        /// Returns the merged ranges in document order, written like "A2:A3".
        /// </summary>
        internal static string[] Merges(WorkbookPart workbook, string sheetName)
        {
            var sheet = workbook.Workbook.Sheets.Elements<Sheet>().Single(s => s.Name == sheetName);
            return ((WorksheetPart)workbook.GetPartById(sheet.Id)).Worksheet.Descendants<MergeCell>().Select(m => m.Reference.Value).ToArray();
        }

        [Fact]
        public void Convert_WithoutExportSettingsWritesEachViewAsASheetOfTheBlankWorkbookAndUploadsIt()
        {
            // Empty download content, because this conversion fetches no images.
            using var vault = new Vault(Array.Empty<byte>());
            using var server = new SoapServer((action, body) => Answer(action, body, vault.Url, null));

            // Exactly one file is produced.
            var result = Assert.Single(Convert(server));

            Assert.Equal("NEW1", result.FileID);
            Assert.Equal("Excel", result.Kind);
            // Exactly one upload, and it names the file report.xlsx.
            Assert.Contains("<filename>report.xlsx</filename>", Assert.Single(vault.Uploads));
            Assert.Contains(server.Requests, r => r.Action == "ConsumeLicense");
            using var document = SpreadsheetDocument.Open(Path.Combine(_folder, "report.xlsx"), false);
            // With no export setting, the sheet takes the name of the view, as the cmf_TabularView
            // reply gives it.
            var cells = Cells(document.WorkbookPart, "Steps view");
            // One header row, then the section spans its two steps; steps come in sort order.
            Assert.Equal(new[] { "Title", "Step", "Due" }, new[] { "A1", "B1", "C1" }.Select(r => cells[r].CellValue.Text));
            Assert.Equal("Intro", cells["A2"].CellValue.Text);
            // The section R1 spans both step rows, so its title cell A2 is merged down over A3.
            Assert.Equal(new[] { "A2:A3" }, Merges(document.WorkbookPart, "Steps view"));
            // Step R3 has sort_order 1, so it comes before R2 and takes row 2 along with the due
            // date.
            Assert.Equal("First", cells["B2"].CellValue.Text);
            // The date is written as a day number with no fraction, since its time is midnight.
            Assert.Equal("45293", cells["C2"].CellValue.Text);
            Assert.Equal("Second", cells["B3"].CellValue.Text);
            // R2 has no due date, so C3 has no value but still has a style, the same one as A3,
            // the covered half of the merge.
            Assert.Null(cells["C3"].CellValue);
            Assert.Equal(cells["A3"].StyleIndex.Value, cells["C3"].StyleIndex.Value);
            // Custom properties are collected as name to text.
            var properties = document.CustomFilePropertiesPart.Properties.Elements<DocumentFormat.OpenXml.CustomProperties.CustomDocumentProperty>()
                .ToDictionary(p => p.Name.Value, p => p.VTLPWSTR.Text);
            Assert.Equal("D1", properties["Aras Document ID"]);
            Assert.Equal("Spec", properties["Aras Document Name"]);
            Assert.Equal("A", properties["Aras Document Revision"]);
            Assert.Equal("3", properties["Aras Document Version"]);
            Assert.Equal("Jane", properties["Aras Document Publisher Name"]);
        }

        [Fact]
        public void Convert_WithExportSettingsNamesTheSheetAndStartsAtTheRowWithoutHeaders()
        {
            // The setting names the sheet Data, starts the view at row 4 and leaves out the header
            // row.
            const string config = "<Item type='cmf_ContentTypeExportToExcel' id='X'><template_file/><Relationships>"
                + "<Item type='cmf_ExportToExcelViewConfig' id='VC1'><worksheet_name>Data</worksheet_name><starting_row_number>4</starting_row_number>"
                + "<include_header>0</include_header><tabular_view><Item type='cmf_TabularView' id='TV1'/></tabular_view></Item></Relationships></Item>";
            using var vault = new Vault(Array.Empty<byte>());
            using var server = new SoapServer((action, body) => Answer(action, body, vault.Url, config));

            Convert(server);

            using var document = SpreadsheetDocument.Open(Path.Combine(_folder, "report.xlsx"), false);
            var cells = Cells(document.WorkbookPart, "Data");
            // With no header, the section's title lands on the starting row itself.
            Assert.Equal("Intro", cells["A4"].CellValue.Text);
            // R3 sorts first and takes row 4, so R2's text is in row 5.
            Assert.Equal("Second", cells["B5"].CellValue.Text);
            // Nothing is written above the starting row.
            Assert.DoesNotContain("A3", cells.Keys);
        }

        [Fact]
        public void Convert_GivesEachValueOfAPropertyItsOwnRowWhenAnElementHasMoreValuesThanChildren()
        {
            // Section R1 has two titles but only one step, and that step has two texts, so each
            // value needs a row of its own.
            const string elements = "<Item type='Doc' id='D1'><Relationships>"
                + "<Item type='Doc_Section' id='S1'><reference_id>R1</reference_id><sort_order>1</sort_order></Item>"
                + "<Item type='Doc_Step' id='S2'><reference_id>R2</reference_id><parent_reference_id>R1</parent_reference_id><sort_order>1</sort_order></Item>"
                + "<Item type='Doc_Title' id='X1' typeId='GT1'><element_reference_id>R1</element_reference_id><value>Intro</value></Item>"
                + "<Item type='Doc_Title' id='X2' typeId='GT1'><element_reference_id>R1</element_reference_id><value>Overview</value></Item>"
                + "<Item type='Doc_Text' id='X3' typeId='GT2'><element_reference_id>R2</element_reference_id><value>First</value></Item>"
                + "<Item type='Doc_Text' id='X4' typeId='GT2'><element_reference_id>R2</element_reference_id><value>Again</value></Item>"
                + "</Relationships></Item>";
            using var vault = new Vault(Array.Empty<byte>());
            using var server = new SoapServer((action, body) => Answer(action, body, vault.Url, null, elements: elements));

            Convert(server);

            using var document = SpreadsheetDocument.Open(Path.Combine(_folder, "report.xlsx"), false);
            var cells = Cells(document.WorkbookPart, "Steps view");
            // The order of the rows is not fixed, so the values are sorted before being compared;
            // GetValueOrDefault turns a missing cell into null, so a missing cell fails the
            // comparison instead of throwing.
            Assert.Equal(new[] { "Intro", "Overview" }, new[] { "A2", "A3" }.Select(r => cells.GetValueOrDefault(r)?.CellValue?.Text).Order());
            Assert.Equal(new[] { "Again", "First" }, new[] { "B2", "B3" }.Select(r => cells.GetValueOrDefault(r)?.CellValue?.Text).Order());
        }

        /// <summary>
        /// The document Spec, a part (C4000000000000000000000000000020), of the content type Spec whose export to Excel
        /// writes the view Steps view on the sheet Steps (without exportSetting, the content type's one view: the sheet
        /// Steps view): one section Intro with the steps First and Second; all made through AML.
        /// </summary>
        internal static void AddSpecDocument(InnovatorServerHost host, bool exportSetting)
        {
            // Builds on the content type and properties that CmfServerTests adds. Its async
            // helpers are waited on with GetAwaiter().GetResult() because this method is
            // synchronous.
            CmfServerTests.AddSpecContentType(host).GetAwaiter().GetResult();
            // Adds the view with columns Title and Step, in col_order 1 then 2, links it to the
            // content type, and adds the export setting only when exportSetting is true. The ids
            // are fixed so that later requests and assertions can refer to them.
            CmfServerTests.Applied(host, "<Item type='cmf_TabularView' action='add' id='C4000000000000000000000000000010'><name>Steps view</name><Relationships>"
                + "<Item type='cmf_TabularViewColumn' action='add'><header>Title</header><property>C4000000000000000000000000000013</property><col_order>1</col_order></Item>"
                + "<Item type='cmf_TabularViewColumn' action='add'><header>Step</header><property>C4000000000000000000000000000014</property><col_order>2</col_order></Item>"
                + "</Relationships></Item>"
                + "<Item type='cmf_ContentType' action='edit' id='C4000000000000000000000000000011'><Relationships>"
                + "<Item type='cmf_ContentTypeView' action='add'><related_id>C4000000000000000000000000000010</related_id></Item>"
                + (exportSetting ? "<Item type='cmf_ContentTypeExportRel' action='add'><related_id><Item type='cmf_ContentTypeExportToExcel' action='add'><name>Steps</name><Relationships>"
                + "<Item type='cmf_ExportToExcelViewConfig' action='add'><worksheet_name>Steps</worksheet_name><starting_row_number>1</starting_row_number><include_header>1</include_header>"
                + "<tabular_view>C4000000000000000000000000000010</tabular_view></Item></Relationships></Item></related_id></Item>" : "")
                + "</Relationships></Item>").GetAwaiter().GetResult();
            // The elements are added last, after the content type and view they rely on.
            CmfServerTests.AddSpecElements(host).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Every property is named "name_" plus its id; the label test shows that this name appears
        /// where the label is empty.
        /// </summary>
        private static DocElementProperty Property(string id, string label, int order, string dataType = "string") =>
            new DocElementProperty(new Collection<ComputedProperty>()) { id = id, name = "name_" + id, label = label, columnOrder = order, dataType = dataType };

        /// <summary>
        /// Each call copies the blank workbook embedded in the export assembly to t.xlsx in the
        /// test folder, overwriting any earlier copy.
        /// </summary>
        private string BlankCopy()
        {
            string path = Path.Combine(_folder, "t.xlsx");
            using var resource = typeof(ExcelExport).Assembly.GetManifestResourceStream("Aras.Cmf.Publishing.Excel.blank.xlsx");
            using var file = File.Create(path);
            resource.CopyTo(file);
            return path;
        }

        [Fact]
        public void Export_PutsGroupTitlesAboveLabelsLetsTheItemStyleWinAndKeepsACustomPropertyIdOnRewrite()
        {
            // Main covers P1 and P2, columns A and B; Extra covers P3, column C.
            var main = new ColumnGroupElement { label = "Main" };
            main.addProperty(Property("P1", "One", 1));
            main.addProperty(Property("P2", "", 2));
            var extra = new ColumnGroupElement { label = "Extra" };
            extra.addProperty(Property("P3", "Three", 3));
            var groups = new ColumnGroupCollection();
            groups.ColumnGroups.Add(main);
            groups.ColumnGroups.Add(extra);
            // The property's style sets red text on green. The item's own style below sets only a
            // black text colour, so the cell ends up with black text from the item and the green
            // fill from the property.
            main.properties[0].contentStyle = new CmfStyle { textColor = "#ff0000", backgroundColor = "#00ff00" };
            var subRow = new SubRowDictionary
            {
                ["P1"] = new TableItemModel { value = "a", rowSpan = 1, cmfStyle = new CmfStyle { textColor = "#000000" } },
                ["P3"] = new TableItemModel { value = "c", rowSpan = 1 },
            };
            var data = new SpreadsheetData(groups, new Collection<GridDataRow> { new GridDataRow(new Collection<SubRowDictionary> { subRow }) }) { ViewId = "V" };
            var settings = new ExcelExportSettings();
            // FirstRow 2 puts the group titles in row 2, the labels in row 3 and the data in row
            // 4.
            settings.SpreadsheetExportSettings.Add(new SpreadsheetExportSetting { ViewId = "V", SpreadsheetName = "S", FirstRow = 2 });
            // Exported first with "first". The second export writes no sheets and only changes
            // this value, so it shows that a rewrite replaces the property in place instead of
            // adding a second one.
            settings.CustomProperties["k"] = "first";
            string path = BlankCopy();

            new ExcelExport(null).Export(path, new[] { data }, settings);
            settings.CustomProperties["k"] = "second";
            new ExcelExport(null).Export(path, Array.Empty<SpreadsheetData>(), settings);

            using var document = SpreadsheetDocument.Open(path, false);
            var cells = Cells(document.WorkbookPart, "S");
            Assert.Equal("Main", cells["A2"].CellValue.Text);
            Assert.Equal("Extra", cells["C2"].CellValue.Text);
            // A group that spans one column still gets a merge range, C2:C2.
            Assert.Equal(new[] { "A2:B2", "C2:C2" }, Merges(document.WorkbookPart, "S"));
            // P2's empty label falls back to the property's name.
            Assert.Equal(new[] { "One", "name_P2", "Three" }, new[] { "A3", "B3", "C3" }.Select(r => cells[r].CellValue.Text));
            Assert.Equal("a", cells["A4"].CellValue.Text);
            // The sub-row has no entry for P2, so B4 has no value.
            Assert.Null(cells["B4"].CellValue);
            var stylesheet = document.WorkbookPart.WorkbookStylesPart.Stylesheet;
            var format = stylesheet.CellFormats.Elements<CellFormat>().ElementAt((int)cells["A4"].StyleIndex.Value);
            // Colours are stored as ARGB hex with an opaque ff alpha: the item's #000000 becomes
            // ff000000.
            Assert.Equal("ff000000", stylesheet.Fonts.Elements<Font>().ElementAt((int)format.FontId.Value).Color.Rgb.Value);
            // The fill keeps the property's background #00ff00 as ff00ff00, because the item style
            // sets no background.
            Assert.Equal("ff00ff00", stylesheet.Fills.Elements<Fill>().ElementAt((int)format.FillId.Value).PatternFill.ForegroundColor.Rgb.Value);
            var property = Assert.Single(document.CustomFilePropertiesPart.Properties.Elements<DocumentFormat.OpenXml.CustomProperties.CustomDocumentProperty>());
            Assert.Equal("second", property.VTLPWSTR.Text);
            // Custom property ids in Open XML start at 2, so the rewritten property keeps the
            // first id there is.
            Assert.Equal(2, property.PropertyId.Value);
        }

        [Fact]
        public void Export_AppliesAFractionalFontSizeOfAStyle()
        {
            var group = new ColumnGroupElement { label = "Main" };
            group.addProperty(Property("P1", "One", 1));
            // A font size with a fraction, given as text, must come through as the double 10.5.
            group.properties[0].contentStyle = new CmfStyle { fontSize = "10.5" };
            var subRow = new SubRowDictionary { ["P1"] = new TableItemModel { value = "a", rowSpan = 1 } };
            var groups = new ColumnGroupCollection();
            groups.ColumnGroups.Add(group);
            var data = new SpreadsheetData(groups, new Collection<GridDataRow> { new GridDataRow(new Collection<SubRowDictionary> { subRow }) }) { ViewId = "V" };
            var settings = new ExcelExportSettings();
            settings.SpreadsheetExportSettings.Add(new SpreadsheetExportSetting { ViewId = "V", SpreadsheetName = "S", FirstRow = 1 });
            string path = BlankCopy();

            new ExcelExport(null).Export(path, new[] { data }, settings);

            using var document = SpreadsheetDocument.Open(path, false);
            // The cell is found by its value, because this test doesn't check where it is placed.
            var cell = Cells(document.WorkbookPart, "S").Values.Single(c => c.CellValue?.Text == "a");
            var stylesheet = document.WorkbookPart.WorkbookStylesPart.Stylesheet;
            var format = stylesheet.CellFormats.Elements<CellFormat>().ElementAt((int)cell.StyleIndex.Value);
            Assert.Equal(10.5, stylesheet.Fonts.Elements<Font>().ElementAt((int)format.FontId.Value).FontSize.Val.Value);
        }

        [Fact]
        public void Export_DownloadsAnImageCellAndFitsItCentredIntoTheCell()
        {
            byte[] jpeg;
            // A 100 × 20 pixel JPEG, served by the vault for every download.
            using (var image = new Image<Rgba32>(100, 20))
            using (var stream = new MemoryStream())
            {
                image.SaveAsJpeg(stream);
                jpeg = stream.ToArray();
            }
            using var vault = new Vault(jpeg);
            // The File request is answered with pic.jpg, located in vault V1, whose URL is this
            // listener.
            using var server = new SoapServer((action, body) => Answer(action, body, vault.Url, null, "pic.jpg"));
            var groups = new ColumnGroupCollection();
            var group = new ColumnGroupElement();
            // The image data type makes the export treat the cell value IMG1 as a File id to
            // download.
            group.addProperty(Property("P1", "Picture", 1, "image"));
            groups.ColumnGroups.Add(group);
            var subRow = new SubRowDictionary { ["P1"] = new TableItemModel { value = "IMG1", rowSpan = 1 } };
            var data = new SpreadsheetData(groups, new Collection<GridDataRow> { new GridDataRow(new Collection<SubRowDictionary> { subRow }) }) { ViewId = "V" };
            var settings = new ExcelExportSettings();
            settings.SpreadsheetExportSettings.Add(new SpreadsheetExportSetting { ViewId = "V", SpreadsheetName = "S", FirstRow = 1 });
            string path = BlankCopy();
            // The manager downloads through the fake server's connection into the test folder.
            using var manager = new VaultManager(new HttpServerConnection(server.Url, "Main", "admin", "secret", null, null), _folder);

            new ExcelExport(manager).Export(path, new[] { data }, settings);

            using var document = SpreadsheetDocument.Open(path, false);
            var sheet = document.WorkbookPart.Workbook.Sheets.Elements<Sheet>().Single(s => s.Name == "S");
            var drawings = ((WorksheetPart)document.WorkbookPart.GetPartById(sheet.Id)).DrawingsPart;
            // The picture is anchored to one cell by its top-left corner; the marker is
            // zero-based, so column 0 and row 1 mean column A, second row.
            var anchor = Assert.Single(drawings.WorksheetDrawing.Elements<Xdr.OneCellAnchor>());
            Assert.Equal("0", anchor.FromMarker.ColumnId.Text);
            Assert.Equal("1", anchor.FromMarker.RowId.Text);
            // The cell is 149 x 20 px (1,419,225 x 190,500 EMU); the 100 x 20 px picture at 96 dpi fits
            // at its own size and is centred across.
            Assert.Equal(952500L, anchor.Extent.Cx.Value);
            Assert.Equal(190500L, anchor.Extent.Cy.Value);
            // Centring across the cell: (149 − 100) / 2 = 24.5 px, and 24.5 × 9525 = 233362.5 EMU,
            // kept as 233362.
            Assert.Equal("233362", anchor.FromMarker.ColumnOffset.Text);
            // Only one image part is stored for the single picture.
            Assert.Single(drawings.ImageParts);
        }
    }
}
