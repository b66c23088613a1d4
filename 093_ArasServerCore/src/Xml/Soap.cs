using System.Xml;

namespace Aras.Server.Core
{
	/// <summary>
	/// Reads and writes the server's SOAP answers: a Result or a Fault in the envelope's Body.
	/// </summary>
	public static class Soap
	{
		public const string EnvelopeNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
		private const string BodyPath = "/*[local-name()='Envelope']/*[local-name()='Body']";
		private const string FaultPath = BodyPath + "/*[local-name()='Fault']";

		/// <summary>The Result element of the answer's Body, or null when it has none.</summary>
		public static XmlElement GetResultNodeFromResponse(XmlDocument responseDom) => AmlXml.GetResultNodeFromResponse(responseDom);

		/// <summary>The request's first Item element; a request without one is refused.</summary>
		public static XmlElement GetNotNullRequestItem(this XmlDocument requestDom, Abstractions.Internal.IErrorLookup errorLookup)
		{
			return requestDom?.SelectSingleNode("//Item") as XmlElement
				?? throw new InnovatorServerException(errorLookup.Lookup("Soap_RequestItemNotFound"));
		}

		/// <summary>The answer's first Item element; a fault is thrown and an answer without an Item is refused.</summary>
		public static XmlElement GetNotNullResponseItem(this XmlDocument responseDom, Abstractions.Internal.IErrorLookup errorLookup)
		{
			if (responseDom.SelectSingleNode(FaultPath) != null)
			{
				throw new InnovatorServerException(responseDom);
			}
			return responseDom.SelectSingleNode(BodyPath + "/Result/Item") as XmlElement
				?? throw new InnovatorServerException(errorLookup.Lookup("Soap_ResponseItemNotFound"));
		}

		/// <summary>The message of the answer's fault as a user reads it.</summary>
		public static string GetHumanReadableFaultMessage(XmlDocument responseDom) => responseDom.GetFaultString();

		/// <summary>The faultstring of the response's fault.</summary>
		public static string GetFaultString(XmlDocument responseDom) => AmlXml.GetFaultString(responseDom);

		/// <summary>
		/// Makes doc an empty envelope and answers its Body element, holding an empty Result when
		/// withResult is set.
		/// </summary>
		public static XmlElement MakeBody(XmlDocument doc, bool withResult)
		{
			var body = (XmlElement)MakeBordersImplementation(doc).ParentNode;
			if (!withResult)
				body.RemoveAll();
			return body;
		}

		/// <summary>Makes responseDom an empty envelope and answers its Body's new Result element.</summary>
		/// <summary>The envelope and body; with withResult, the Result element under the body too.</summary>
		public static XmlElement MakeBordersImplementation(this XmlDocument responseDom, bool withResult) =>
			withResult ? MakeBordersImplementation(responseDom) : MakeBody(responseDom, false);

		public static XmlElement MakeBordersImplementation(this XmlDocument responseDom)
		{
			responseDom.RemoveAll();
			var envelope = responseDom.AppendChild(responseDom.CreateElement("SOAP-ENV", "Envelope", EnvelopeNamespace));
			var body = envelope.AppendChild(responseDom.CreateElement("SOAP-ENV", "Body", EnvelopeNamespace));
			return (XmlElement)body.AppendChild(responseDom.CreateElement("Result"));
		}

		/// <summary>Sets the text of the answer's Result, making responseDom an answer when it has no Result yet.</summary>
		public static void SetResult(XmlDocument responseDom, string result)
		{
			(responseDom.GetResultNodeFromResponse() ?? responseDom.MakeBordersImplementation()).InnerText = result;
		}

		/// <summary>Makes responseDom a fault answer with this code and message.</summary>
		public static void SetErrorMessage(this XmlDocument responseDom, string faultCode, string faultString)
		{
			var body = MakeBordersImplementation(responseDom).ParentNode;
			body.RemoveAll();
			var fault = body.AppendChild(responseDom.CreateElement("SOAP-ENV", "Fault", EnvelopeNamespace));
			fault.AppendChild(responseDom.CreateElement("faultcode")).InnerText = faultCode;
			fault.AppendChild(responseDom.CreateElement("faultstring")).InnerText = faultString;
		}

		/// <summary>Makes responseDom a fault answer with this code and message, and the detail under detail/message.</summary>
		/// <summary>The fault with its detail; the exception, when given, is not shown to the client.</summary>
		public static void SetErrorMessage(XmlDocument responseDom, string faultCode, string faultString, string detail, System.Exception exception)
		{
			if (detail == null)
				SetErrorMessage(responseDom, faultCode, faultString);
			else
				SetErrorMessage(responseDom, faultCode, faultString, detail);
		}

		public static void SetErrorMessage(XmlDocument responseDom, string faultCode, string faultString, string detail)
		{
			SetErrorMessage(responseDom, faultCode, faultString);
			var fault = responseDom.SelectSingleNode(FaultPath);
			fault.AppendChild(responseDom.CreateElement("detail")).AppendChild(responseDom.CreateElement("message")).InnerText = detail;
		}

		/// <summary>The Message element of the response body, added when there is none yet.</summary>
		public static XmlElement GetMessageNode(XmlDocument responseDom)
		{
			var body = (XmlElement)responseDom.SelectSingleNode(BodyPath);
			return body.SelectSingleNode("Message") as XmlElement ?? (XmlElement)body.AppendChild(responseDom.CreateElement("Message"));
		}

		/// <summary>Replaces the code of the fault responseDom holds; no fault, no change.</summary>
		public static void SetFaultCode(XmlDocument responseDom, string faultCode)
		{
			var code = responseDom.SelectSingleNode(FaultPath + "/faultcode");
			if (code != null)
				code.InnerText = faultCode;
		}

		public static bool HasAnyFault(this XmlDocument responseDom)
		{
			return responseDom?.SelectSingleNode(FaultPath) != null;
		}

		/// <summary>Any fault, or with ignoreNoItemsFound a fault other than "no items found".</summary>
		public static bool HasFault(XmlDocument responseDom, bool ignoreNoItemsFound)
		{
			return ignoreNoItemsFound ? HasNonZeroFault(responseDom) : HasAnyFault(responseDom);
		}

		/// <summary>A fault with a code other than 0, that is a real error rather than "no items found".</summary>
		public static bool HasNonZeroFault(XmlDocument responseDom)
		{
			return HasAnyFault(responseDom) && !HasZeroFault(responseDom);
		}

		/// <summary>Makes responseDom an answer whose Result holds the message text, and answers that Result.</summary>
		public static XmlElement MakeResponseMessage(this XmlDocument responseDom, string message, string soapAction, SoapActions.ISoapActionNameTransformer soapActionNameTransformer)
		{
			var result = MakeBordersImplementation(responseDom);
			result.InnerText = message;
			return result;
		}

		/// <summary>Makes responseDom an answer whose Result holds &lt;id&gt;id&lt;/id&gt;, and answers that id element.</summary>
		public static XmlElement MakeResponseId(XmlDocument responseDom, string id)
		{
			var idElement = (XmlElement)MakeBordersImplementation(responseDom).AppendChild(responseDom.CreateElement("id"));
			idElement.InnerText = id;
			return idElement;
		}

		/// <summary>A fault with code 0, the answer for "no items found".</summary>
		public static bool HasZeroFault(this XmlDocument responseDom)
		{
			return responseDom?.SelectSingleNode(FaultPath + "/faultcode")?.InnerText.Trim() == "0";
		}

		/// <summary>
		/// Sets &lt;event name="name" value="value"/&gt; in the &lt;Message&gt; of the response body,
		/// replacing an event of that name; a document without a SOAP body is left as is.
		/// </summary>
		public static void SetMessage(XmlDocument responseDom, string name, string value)
		{
			var body = responseDom?.DocumentElement?.SelectSingleNode("*[local-name()='Body']") as XmlElement;
			if (body == null)
			{
				return;
			}

			var message = body.SelectSingleNode("Message") as XmlElement ?? (XmlElement)body.AppendChild(responseDom.CreateElement("Message"));
			foreach (XmlElement old in message.SelectNodes("event[@name=" + (name.Contains('\'') ? "\"" + name + "\"" : "'" + name + "'") + "]"))
			{
				message.RemoveChild(old);
			}

			var evt = responseDom.CreateElement("event");
			evt.SetAttribute("name", name);
			evt.SetAttribute("value", value);
			message.AppendChild(evt);
		}
	}
}
