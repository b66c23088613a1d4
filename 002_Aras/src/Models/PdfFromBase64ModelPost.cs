/*
 * Request models for producing a PDF from Base64 content and fetching it by cache key; every check
 * is a DataAnnotations attribute on a string.
 */
using System.ComponentModel.DataAnnotations;

namespace Models
{
  public class PdfFromBase64ModelGet
  {
    /// <summary>
    /// Accepts letters, digits and dots followed by "pdf" in any case, so "report.PDF" and "a1pdf"
    /// pass but "my-report.pdf" does not. The second attribute rejects blank keys.
    /// </summary>
    [RegularExpression(@"^[a-zA-Z0-9\.]+(?i)pdf(?-i)$",
      ErrorMessage = "CacheKey is invalid")]
    [StringIsNotNullEmptyWhiteSpace(ErrorMessage = "Cache string is empty")]
    public string CacheKey { get; set; }
    /// <summary>
    /// Accepts any characters except double quote, &lt;, &gt;, | and backslash, including line
    /// breaks; an empty or missing name passes.
    /// </summary>
    [RegularExpression(@"^((?![""<>|\\])[\s\S])*$",
      ErrorMessage = "Invalid file name")]
    public string OutputFileName { get; set; }
  }
  public class PdfFromBase64ModelPost
  {
    /// <summary>
    /// Format of possible base64 string:
    /// ^(?:data:([a-z]+/[a-z]+(;[a-z-]+=[a-z-]+)?)?(;base64)?,)*
    /// (?:[A-Za-z0-9+/]{4})*(?:[A-Za-z0-9+/]{2}==|[A-Za-z0-9+/]{3}=)?$
    /// Ìdtype in form of the format is followed by its optional parameters withing.
    /// Next is the prefix.^(?:data:([a-z]+/[a-z]+(;[a-z-]+=[a-z-]+)?)?(;base64)?,)*
    /// Last piece is content.
    /// Content length should be devided by 4 wthout reminder.
    /// Remain two bytes are used for padding.
    /// </summary>
    [RegularExpression(
      @"^(?:data:([a-z]+/[a-z]+(;[a-z-]+=[a-z-]+)?)?(;base64)?,)*" +
      @"(?:[A-Za-z0-9+/]{4})*(?:[A-Za-z0-9+/]{2}==|[A-Za-z0-9+/]{3}=)?$",
      ErrorMessage = "Base64 string is invalid")]
    [StringIsNotNullEmptyWhiteSpace(ErrorMessage = "Base64 string is empty")]
    public string Base64String { get; set; }

    /// <summary>
    /// Uses the same cache key rule as the get model.
    /// </summary>
    [RegularExpression(@"^[a-zA-Z0-9\.]+(?i)pdf(?-i)$",
      ErrorMessage = "CacheKey is invalid")]
    [StringIsNotNullEmptyWhiteSpace(ErrorMessage = "Cache string is empty")]
    public string CacheKey { get; set; }
  }
}
