/*
 * Writes a mail message to a text file in the server temp folder instead of sending it. The file
 * holds TO, FROM and SUBJECT lines, then the main body, then the decoded content of each alternate
 * view under its own header line. The file path is logged at debug level.
 */
using System.Globalization;
using System.IO;
using System.Net.Mail;
using System.Text;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using Microsoft.Extensions.Logging;

namespace Aras.Server.Mailing.SetUpAndSendMail.SetupSmtpSendMail.SaveToFile;

internal sealed class SendMailSaveToFileHandler(
  IGuidModule guid,
  IServerEnvironment serverEnvironment,
  ILogger<SendMailSaveToFile> logger) : IActionHandler<SendMailSaveToFile>
{
  private readonly IGuidModule _guid = guid;
  private readonly IServerEnvironment _serverEnvironment = serverEnvironment;
  private readonly ILogger<SendMailSaveToFile> _logger = logger;

  public void Invoke(SendMailSaveToFile action)
  {
    MailMessage mailMessage = action.msg;

    string path = _serverEnvironment.GetTempFolderPath();

    // The name is local time to hundredths of a second followed by a new id, so messages written
    // in the same hundredth still get distinct files.
    string fileName =
        $"{DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-ff", DateTimeFormatInfo.InvariantInfo)}-{_guid.NewId()}.txt";

    string pathName = Path.Join(path, fileName);

    _logger.LogDebug("file: {PathName}", pathName);

    StreamWriter streamWriter = null;
    try
    {
      streamWriter = new StreamWriter(pathName);

      streamWriter.Write("TO: ");
      streamWriter.Write(mailMessage.To);
      // Header lines end with an explicit CRLF on any platform, and the body follows the subject
      // line directly with no blank line.
      streamWriter.Write("\r\n");
      streamWriter.Write("FROM: ");
      streamWriter.Write(mailMessage.From);
      streamWriter.Write("\r\n");
      streamWriter.Write("SUBJECT: ");
      streamWriter.Write(mailMessage.Subject);
      streamWriter.Write("\r\n");
      streamWriter.Write(mailMessage.Body);

      if (mailMessage.AlternateViews.Count > 0)
      {
        for (int i = 0; i < mailMessage.AlternateViews.Count; i++)
        {
          AlternateView alternateView = mailMessage.AlternateViews[i];
          Stream content = alternateView.ContentStream;

          // Dump the alternate body to the specified file
          content.Position = 0;
          // The buffer is sized to the whole stream, and decoding uses only the byte count that
          // Read actually returned.
          byte[] somebytes = new byte[content.Length];
          // The view's declared charset selects the decoder; UTF-8 is used when none is set.
          string strContent = (string.IsNullOrEmpty(alternateView.ContentType.CharSet) ? Encoding.UTF8 : Encoding.GetEncoding(alternateView.ContentType.CharSet)).GetString(somebytes, 0, content.Read(somebytes, 0, somebytes.Length));

          // Views are numbered from 1 in these header lines.
          streamWriter.WriteLine("--- Alternate view #" + (i + 1) + ", type = " + alternateView.ContentType.MediaType + " ---");
          streamWriter.Write(strContent);
        }
      }
    }
    finally
    {
      // The writer stays null if its constructor threw, so it is closed only when the file was
      // opened.
      if (streamWriter != null)
      {
        streamWriter.Close();
      }
    }
  }
}
