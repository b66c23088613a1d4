using System;

namespace Aras.Server.Core
{
	/// <summary>
	/// A server fault reported to the client, with its SOAP fault code.
	/// </summary>
	public class InnovatorServerException : Exception
	{
		public InnovatorServerException() : this(FaultCodes.Aras_GeneralServerFault, (string)null)
		{
		}

		public InnovatorServerException(string message) : this(FaultCodes.Aras_GeneralServerFault, message)
		{
		}

		public InnovatorServerException(string message, Exception innerException) : base(message, innerException)
		{
			FaultCode = FaultCodes.Aras_GeneralServerFault;
		}

		/// <summary>The fault that a SOAP answer holds.</summary>
		public InnovatorServerException(System.Xml.XmlDocument faultDom)
			: this(faultDom.SelectSingleNode("//*[local-name()='Fault']/faultcode")?.InnerText ?? FaultCodes.Aras_GeneralServerFault,
				faultDom.SelectSingleNode("//*[local-name()='Fault']/faultstring")?.InnerText)
		{
		}

		public InnovatorServerException(string faultCode, string message) : base(message)
		{
			FaultCode = faultCode;
		}

		public string FaultCode { get; }

		/// <summary>Writes the fault that tells of this exception into the given document.</summary>
		public virtual void ToSoapFault(System.Xml.XmlDocument faultDom)
		{
			faultDom.SetErrorMessage(FaultCode, Message);
		}
	}
}
