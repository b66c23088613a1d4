using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Aras.ConversionFramework.Converter;
using Aras.ConversionFramework.Utilities;
using Aras.IOM;
using CryptoKey;
using Newtonsoft.Json;
using pdftron.PDF;

namespace Aras.PDF.Watermarking
{

  /// <summary>
  /// Pdf watermark converter class.
  /// Implements method "Convert" from Aras.ConversionFramework.Converter.IConverter interface.
  /// Converter applies PDF templates for underlying and overlying PDF content
  /// to the PDF document.
  ///
  /// Order of watermark templates to ApplyWMTemplates:
  ///
  ///   1. PAGE TYPE is FIRST PAGE
  ///
  ///     - Underlay;
  ///     - Overlay.
  ///
  ///     Note: using "Order" attribute for application.
  ///
  ///     Templates with "Odd Pages", "Even Pages", "All Pages", "Middle Pages"
  ///     USAGE TYPE won't be applied to FIRST PAGE.
  ///
  ///   2. PAGE TYPE is LAST PAGE
  ///
  ///     - Underlay;
  ///     - Overlay.
  ///
  ///     Note: using "Order" attribute for application.
  ///
  ///     Templates with "Odd Pages", "Even Pages", "All Pages", "Middle Pages"
  ///     USAGE TYPE won't be applied to LAST PAGE.
  ///
  ///   3. PAGE TYPE is ODD PAGES.
  ///
  ///     - Underlay;
  ///     - Overlay.
  ///
  ///      Note: if page is "first" (USAGE TYPE "First Page") or "last" (USAGE TYPE "Last Page"),
  ///            template won't be applied.
  ///            using "Order" attribute for application.
  ///
  ///   4. PAGE TYPE is EVEN PAGES
  ///
  ///     - Underlay;
  ///     - Overlay.
  ///
  ///      Note: if page is "first" (USAGE TYPE "First Page") or "last" (USAGE TYPE "Last Page"),
  ///            template wont' be applied.
  ///            using "Order" attribute for application.
  ///
  ///   5. PAGE TYPE is MIDDLE PAGES
  ///
  ///     - Underlay;
  ///     - Overlay.
  ///
  ///      Note: if page is "first" (USAGE TYPE "First Page") or "last" (USAGE TYPE "Last Page"),
  ///            template wont' be applied.
  ///            using "Order" attribute for application.
  ///
  ///   6. PAGE TYPE is ALL PAGES
  ///
  ///     - Underlay;
  ///     - Overlay.
  ///
  ///      Note: using "Order" attribute for application.
  /// </summary>
  public class PdfWatermarkConverter : IConverter
  {
    // Misc:

    private const string FeatureName = @"Aras.PDFWatermark";
    private const string MethodName = "GetPDFTronLicenseData";
    private string cachedTemplatesFolder; // folder to store templates for export
    private const string rootCacheFolderName = "Watermarking.Templates.Cache";

    /// <summary>
    /// Releases all resources used by the PdfWatermarkConverter.
    /// </summary>
    public void Dispose()
    {
    }

    /// <summary>
    /// Executes PDF conversion by sources specified by the params.
    /// </summary>
    /// <param name="context">The conversion context.</param>
    /// <returns>List of the application files resulted from converter work.</returns>
    public IList<FileConversionResult> Convert(ConversionContext context)
    {
      if (context == null)
      {
        throw new ArgumentNullException(nameof(context));
      }

      var innovator = IomFactory.CreateInnovator(context.Connection);

      if (!IsFeatureLicenseActivated(innovator))
      {
        // if PDFWatermarking feature not activated, exit:
        return new List<FileConversionResult>();
      }

      if (!IsPdfConversionLicenseInitialized(innovator))
      {
        // if PDF conversion license not initialized/valid, exit:
        return new List<FileConversionResult>();
      }

      var task = context.ConversionTask;      
      var data = JsonConvert.DeserializeObject<Dictionary<string, string>>(task.UserData);
      data.TryGetValue("source_content_id", out string contentId);
      if (string.IsNullOrWhiteSpace(contentId))
      {
        return new List<FileConversionResult>();
      }

      data.TryGetValue("wm_container_id", out string containerId);
      if (string.IsNullOrWhiteSpace(containerId))
      {
        return new List<FileConversionResult>();
      }

      using (var vaultman = new VaultManager(context.Connection, context.ConversionTempFolder))
      {
        // The cache folder sits beside this conversion's temp folder, not inside it, so it is
        // shared by every conversion under the same parent. Each template file gets its own
        // subfolder, named by its template_file value.
        cachedTemplatesFolder    = Path.Combine(Directory.GetParent(context.ConversionTempFolder).FullName, rootCacheFolderName);
        if (!Directory.Exists(cachedTemplatesFolder))
        {
          Directory.CreateDirectory(cachedTemplatesFolder);
        }

        var mainDocFileSource = vaultman.DownloadFiles(new List<string> { contentId });
        using (var pdfDoc = new PDFDoc(mainDocFileSource[contentId].FullName))
        {
          var totalPages = pdfDoc.GetPageCount();

          // Find attached watermark templates info.
          Item pdfWmTemplateRel = innovator.newItem("PDFWMConfiguration", "get");
          pdfWmTemplateRel.setAttribute("id", containerId);
          Item templateItem = innovator.newItem("PDFWMTemplates", "get");
          pdfWmTemplateRel.addRelationship(templateItem);
          pdfWmTemplateRel = pdfWmTemplateRel.apply();
          Item relationships = pdfWmTemplateRel.getRelationships("PDFWMTemplates");

          // Apply watermark templates.

          if (relationships.getItemCount() > 0)
          {
            // Stamps already on the document are removed first. Without this, converting a
            // document that was stamped before would stack a second copy of each watermark.
            using (var pageSet = new PageSet(1, totalPages, PageSet.Filter.e_all))
            {
              Stamper.DeleteStamps(pdfDoc, pageSet);
            }

            // All underlay templates are stamped before any overlay templates. Each pass works out
            // the first, last, odd, even, middle and all-pages selection for its own usage type.
            this.ApplyWMTemplatesByUsageType(pdfDoc, vaultman, relationships, "Underlay");
            this.ApplyWMTemplatesByUsageType(pdfDoc, vaultman, relationships, "Overlay");
          }


          string targetFileName = mainDocFileSource[contentId].FullName;
          // The downloaded file is overwritten in place, and that same path is what gets uploaded.
          pdfDoc.Save(targetFileName, pdftron.SDF.SDFDoc.SaveOptions.e_linearized);

          var fi = new FileInfo(targetFileName);
          
          var conversions = vaultman.UploadFiles(new List<FileInfo> { fi });
          return conversions.Select(file => new FileConversionResult(file.Value, "PDF")).ToList();                    

        }

      }

    }

    private static bool IsFeatureLicenseActivated(Innovator innovator)
    {
      try
      {
        // A FaultException or EndpointNotFoundException counts as "feature not licensed", so the
        // conversion returns no results. Any other exception propagates to the caller.
        innovator.ConsumeLicense(FeatureName);
      }
      catch (System.ServiceModel.FaultException)
      {
        return false;
      }
      catch (System.ServiceModel.EndpointNotFoundException)
      {
        return false;
      }
      return true;
    }

    private static bool IsPdfConversionLicenseInitialized(Innovator innovator)
    {
      // Gets PDFTron license string for PDF convwesion:
      var getPdfLicenseResult = innovator.applyMethod(MethodName, null);
      if (getPdfLicenseResult.isError())
      {
        return false;
      }
      var itemDoc = new System.Xml.XmlDocument();
      itemDoc.LoadXml(getPdfLicenseResult.dom.OuterXml);
      // The Result node holds the encrypted licence text. An empty decryption result means "not
      // initialised", and then no PDFNet call is made.
      return IsPdfConversionLicenseValid(itemDoc.SelectSingleNode(@"//Result").InnerText);
    }

    /// <summary>
    /// Gets pdf conversion license state.
    /// </summary>
    /// <param name="pdfLicenseResultText">The pdf license result text.</param>
    /// <returns>License state.</returns>
    private static bool IsPdfConversionLicenseValid(string pdfLicenseResultText)
    {
      // decrypt and check:
      // before check RSA public key need to decrypt PDF license key
      var pdfLicenseKey = DecryptLicenseKey(pdfLicenseResultText);

      if (string.IsNullOrWhiteSpace(pdfLicenseKey))
      {
        return false;
      }
      else
      {
        // PDFNet is initialised for the whole process, and this runs on every conversion that gets
        // this far.
        pdftron.PDFNet.Initialize(pdfLicenseKey);

        return true;
      }

    }

    private static string DecryptLicenseKey(string pdfConversionLicense)
    {
      return CryptoManager.GetCryptoManager().DecryptWithPublicKey(pdfConversionLicense);
    }

    /// <summary>
    /// Applies Watermark templates at one pass by same usage type.
    /// </summary>
    /// <param name="pdfDoc">The pdf document.</param>
    /// <param name="vaultManager">The vault manager.</param>
    /// <param name="relationships">The data rows which contain watermark templates info.</param>
    /// <param name="usageType">Type of the usage.</param>
    private void ApplyWMTemplatesByUsageType(PDFDoc pdfDoc, VaultManager vaultManager, Item relationships, string usageType)
    {
      var docPageCount = pdfDoc.GetPageCount();
      var pageNumbers = new List<int>();
      // pageNumbers holds the pages not yet claimed by a more specific page type. Whatever is left
      // at the end receives the "All Pages" templates.
      for (var page_num = 1; page_num <= docPageCount; page_num++)
      {
        pageNumbers.Add(page_num);
      }
      int firstPageStart = 1;
      int lastPageEnd = docPageCount;

      // Apply first and last page.
      using (var pageset = new PageSet(1))
      {
        // Page 1 is claimed only if at least one matching "First Page" template exists. Otherwise
        // it stays available to the odd, middle and all-pages selections.
        if (ApplyWMTemplate(pdfDoc, vaultManager, relationships, usageType, "First Page", pageset))
        {
          firstPageStart = 2;
          pageNumbers.Remove(1);
        }
      }

      // In a one-page document the last page is also the first page, so "Last Page" is skipped and
      // page 1 is never stamped twice.
      if (docPageCount > 1)
      {
        using (var curPageSet = new PageSet(docPageCount))
        {
          if (this.ApplyWMTemplate(pdfDoc, vaultManager, relationships, usageType, "Last Page", curPageSet))
          {
            lastPageEnd = docPageCount - 1;
            pageNumbers.Remove(docPageCount);
          }
        }
      }

      // Apply Odd Pages type
      var oddPages = false;
      // The range leaves out first and last pages that were already claimed. Example: 10 pages
      // with both claimed gives the range 2..9, and the odd filter yields 3, 5, 7, 9.
      using (var curPageSet = new PageSet(firstPageStart, lastPageEnd, PageSet.Filter.e_odd))
      {
        oddPages = this.ApplyWMTemplate(pdfDoc, vaultManager, relationships, usageType, "Odd Pages", curPageSet);
        if (oddPages)
        {
          // Every odd number is removed. Page 1 is either already gone or was inside the stamped
          // range, so nothing odd is left for "All Pages".
          pageNumbers.RemoveAll(delegate (int pageNum) {return pageNum % 2 == 1;});
        }
      }
      // Apply Even Pages type
      var evenPages = false;
      // A one-page document has no even page.
      if (docPageCount > 1)
      {
        using (var curPageSet = new PageSet(firstPageStart, lastPageEnd, PageSet.Filter.e_even))
        {
          evenPages = this.ApplyWMTemplate(pdfDoc, vaultManager, relationships, usageType, "Even Pages", curPageSet);
          if (evenPages)
          {
            pageNumbers.RemoveAll(delegate (int pageNum) {return pageNum % 2 == 0;});
          }
        }
      }

      // Apply Middle Pages.
      this.ApplyWMTemplatesToMiddlePages(pdfDoc, vaultManager, relationships, usageType, oddPages, evenPages, pageNumbers);

      // Apply All Pages.
      if (pageNumbers.Count > 0)
      {
        // The set is built page by page from the leftovers, because the remaining pages need not
        // form a range.
        using (var curPageSet = new PageSet())
        {
          foreach (var page_num in pageNumbers)
          {
            curPageSet.AddPage(page_num);
          }
          this.ApplyWMTemplate(pdfDoc, vaultManager, relationships, usageType, "All Pages", curPageSet);
        }
      }
    }

    /// <summary>
    /// Applies watermark page templates to middle pages.
    /// </summary>
    /// <param name="pdfDoc">pdf document</param>
    /// <param name="vaultManager">vault manager</param>
    /// <param name="relationships">page templates info.</param>
    /// <param name="usageType">usage type for page.</param>
    /// <param name="oddPages">true if odd pages are done.</param>
    /// <param name="evenPages">true if even pages are done.</param>
    /// <param name="pageNumbers">page numbers for all pages. Done pages are removed in function.</param>
    private void ApplyWMTemplatesToMiddlePages(PDFDoc pdfDoc, VaultManager vaultManager, Item relationships, string usageType, bool oddPages, bool evenPages, List<int> pageNumbers)
    {
      // Middle pages are always 2..n-1, whatever First and Last did, and only the parity not
      // already handled by Odd or Even is used. Example: 6 pages with Odd done gives middle pages
      // 2 and 4. When both parities are done, nothing is stamped here.
      var docPageCount = pdfDoc.GetPageCount();

      // Apply Middle Pages.
      if (docPageCount > 2)
      {
        if (oddPages)
        {
          if (!evenPages)
          {
            using (var curPageSet = new PageSet(2, (docPageCount - 1), PageSet.Filter.e_even))
            {
              if (this.ApplyWMTemplate(pdfDoc, vaultManager, relationships, usageType, "Middle Pages", curPageSet))
              {
                pageNumbers.RemoveAll(delegate (int pageNum) {return pageNum > 1 && pageNum < docPageCount && pageNum % 2 == 0;});
              }
            }
          }
        }
        else if (evenPages)
        {
          using (var curPageSet = new PageSet(2, (docPageCount - 1), PageSet.Filter.e_odd))
          {
            if (this.ApplyWMTemplate(pdfDoc, vaultManager, relationships, usageType, "Middle Pages", curPageSet))
            {
              pageNumbers.RemoveAll(delegate (int pageNum) {return pageNum > 1 && pageNum < docPageCount && pageNum % 2 == 1;});
            }
          }
        }
        else
        {
          using (var curPageSet = new PageSet(2, (docPageCount - 1), PageSet.Filter.e_all))
          {
            if (this.ApplyWMTemplate(pdfDoc, vaultManager, relationships, usageType, "Middle Pages", curPageSet))
            {
              pageNumbers.RemoveAll(delegate (int pageNum) {return pageNum > 1 && pageNum < docPageCount;});
            }
          }
        }
      }
    }

    /// <summary>
    /// Download the files by given page templaes, create stamper and stamps the current page.
    /// </summary>
    /// <param name="pdfDoc">The pdf document.</param>
    /// <param name="vaultManager">The vault manager.</param>
    /// <param name="relationships">The data rows which contain watermark templates info.</param>
    /// <param name="usageType">Type of the usage.</param>
    /// <param name="pageType">Type of the page.</param>
    /// <param name="curPageSet">The current page set.</param>
    /// <returns>true, if template has been successfully applied.</returns>
    private bool ApplyWMTemplate(PDFDoc pdfDoc, VaultManager vaultManager, Item relationships, string usageType, string pageType, PageSet curPageSet)
    {
      // SortedDictionary applies templates in ascending usage_order. Templates with the same order
      // keep the order of the relationships.
      var itemsOrderDictionary = new SortedDictionary<int, List<Item>>();

      var count = relationships.getItemCount();
      if (count > 0)
      {
        List<Item> itemsList = null;
        for (var i = 0; i < count; i++)
        {
          var curItem = relationships.getItemByIndex(i);
          if (usageType.Equals(curItem.getProperty("usage_type"), StringComparison.Ordinal)
            && pageType.Equals((curItem.getProperty("page_type")), StringComparison.Ordinal))
          {
            // A missing usage_order becomes 0, because Convert.ToInt32 of a null string returns 0,
            // so it sorts before 1. Text that is not a number, and negative values, become 1.
            var itemOrder = 1;
            var strOrder = curItem.getProperty("usage_order");
            try
            {
              itemOrder = System.Convert.ToInt32(strOrder, CultureInfo.CurrentCulture);
              if (itemOrder < 0)
              {
                itemOrder = 1;
              }
            }
            catch (FormatException)
            {
              itemOrder = 1;
            }

            if (itemsOrderDictionary.ContainsKey(itemOrder))
            {
              itemsList = itemsOrderDictionary[itemOrder];
            }
            else
            {
              itemsList = new List<Item>();
              itemsOrderDictionary.Add(itemOrder, itemsList);
            }

            itemsList.Add(curItem);
          }
        }
      }

      if (itemsOrderDictionary.Count > 0)
      {
        // A relative scale of 1 by 1 sizes the template to the target page. Together with centring
        // and full opacity, each template covers the page exactly.
        using (var stamper = new Stamper(Stamper.SizeType.e_relative_scale, 1, 1))
        {
          stamper.SetOpacity(1);
          stamper.SetAlignment(Stamper.HorizontalAlignment.e_horizontal_center, Stamper.VerticalAlignment.e_vertical_center);

          string fileName = null;
          var filesToDownload = new List<string>();
          var cachedTemplates = new Dictionary<string, FileInfo>();

          // Download resource files.
          foreach (var itemList in itemsOrderDictionary.Values)
          {
            foreach (var item in itemList)
            {
              fileName = item.getProperty("template_file");
              if (!string.IsNullOrWhiteSpace(fileName))
              {
                // The cache is keyed by the template_file value. The first file found in its
                // folder is used as the template, and an empty folder forces a fresh download.
                var curFolder = Path.Combine(cachedTemplatesFolder, fileName);
                if (Directory.Exists(curFolder))
                {
                  var files = Directory.GetFiles(curFolder);
                  if (files.Length > 0)
                  {
                    cachedTemplates.Add(fileName, new FileInfo(files[0]));
                  }
                  else
                  {
                    filesToDownload.Add(fileName);
                  }
                }
                else
                {
                  filesToDownload.Add(fileName);
                }
              }
            }
          }

          IDictionary<string, FileInfo> templateFilesMapping = null;
          if (filesToDownload.Count > 0)
          {
            templateFilesMapping = vaultManager.DownloadFiles(filesToDownload);
            foreach (var templateFileName in filesToDownload)
            {
              var curFolder = Path.Combine(cachedTemplatesFolder, templateFileName);
              // A downloaded file is copied into the cache only when its folder does not exist
              // yet, so existing cache entries are never replaced.
              if (!Directory.Exists(curFolder))
              {
                Directory.CreateDirectory(curFolder);
                File.Copy(templateFilesMapping[templateFileName].FullName, Path.Combine(curFolder, templateFilesMapping[templateFileName].Name));
              }
            }
          }
          else
          {
            templateFilesMapping = new Dictionary<string, FileInfo>();
          }

          // Cached files are merged into the mapping, so the apply loop below finds every
          // template_file by name.
          foreach (var name in cachedTemplates.Keys)
          {
            templateFilesMapping[name] = cachedTemplates[name];
          }

          // Apply templates.
          foreach (var itemOrder in itemsOrderDictionary.Keys)
          {
            foreach (var item in itemsOrderDictionary[itemOrder])
            {
              fileName = item.getProperty("template_file");
              if (!string.IsNullOrWhiteSpace(fileName))
              {
                using (var tempDoc = new PDFDoc(templateFilesMapping[fileName].FullName))
                {
                  // Overlay stamps go in front of the page content; any other usage type is
                  // stamped as background.
                  if ("Overlay".Equals(usageType, StringComparison.Ordinal))
                  {
                    stamper.SetAsBackground(false);
                  }
                  else
                  {
                    stamper.SetAsBackground(true);
                  }

                  // Only the first page of a template PDF is used.
                  var tmpPage = tempDoc.GetPage(1);
                  stamper.StampPage(pdfDoc, tmpPage, curPageSet);
                }
              }
            }
          }
        }

        // True as soon as any template matched the usage and page type, even one without a file
        // name, so the caller treats those pages as claimed.
        return true;
      }

      return false;
    }
  }
}
