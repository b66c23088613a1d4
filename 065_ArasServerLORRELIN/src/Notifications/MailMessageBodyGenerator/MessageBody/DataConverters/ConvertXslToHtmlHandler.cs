/*
 * Renders an XML document to an HTML string with the mail message XSL template. It asks the action
 * processor for the template text, then for a compiled transform of it, and writes the result
 * through an XmlWriter that uses the transform's own output settings.
 */
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using Aras.Mediator;
using Aras.Server.Lorrelin.Notifications.MailMessageBodyGenerator.Templates;

namespace Aras.Server.Lorrelin.Notifications.MailMessageBodyGenerator.MessageBody.DataConverters
{
	[ActionHandler]
	internal sealed class ConvertXslToHtmlHandler : IActionHandler<ConvertXslToHtml, string>
	{
		/// <summary>
		/// Dispatches the template lookup and the transform compilation to their handlers.
		/// </summary>
		private readonly IActionProcessor _actionProcessor;

		public ConvertXslToHtmlHandler(IActionProcessor actionProcessor)
		{
			_actionProcessor = actionProcessor;
		}

		public string Invoke(ConvertXslToHtml action)
		{
			XmlDocument inputDoc = action.InputDoc;
			string messageXslTemplate = _actionProcessor.Process(
				new GetMessageXslTemplate());
			XslCompiledTransform transformer = _actionProcessor.Process(
				new CreateXslCompiledTransform(messageXslTemplate));
			string messageHtmlTemplate;
			using (StringWriter stringWriter = new StringWriter(CultureInfo.InvariantCulture))
			{
				using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter, transformer.OutputSettings))
				{
					transformer.Transform(inputDoc, xmlWriter);
				}

				// The string is read only after the XmlWriter's using block ends, so any output
				// the writer still buffers has already been flushed into the StringWriter.
				messageHtmlTemplate = stringWriter.ToString();
			}

			return messageHtmlTemplate;
		}
	}
}
