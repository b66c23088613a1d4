/*
 * Exposes license-manager operations as web-method style endpoints under a single asmx-like route,
 * taking form-posted arguments. Operations that return a string go through
 * ProcessRequestAndGetResult, which wraps the returned text in a UTF-8 XML string element.
 * Operations that return nothing go through ProcessRequest. Both helpers catch
 * InnovatorServerException and rethrow it as InvalidOperationException, with the original
 * exception kept as the inner exception.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

using Microsoft.AspNetCore.Mvc;

using Aras.Server.Core;
using Aras.Server.Filters;
using Aras.Server.Licensing;

namespace Aras.Server.Controllers
{
	/// <summary>
	/// Order values put authentication ahead of user validation among the action filters.
	/// </summary>
	[ApiController]
	[AuthorizationFilter]
	[DatabaseResourceFilter]
	[AuthenticationFilter(Order = 1)]
	[ValidateUserActionFilter(Order = 2)]
	[WebMethodCompatibleExceptionFilter]
	[Route("/Licensing.asmx")]
	internal class LicensingController : ControllerBase
	{
		private readonly ILicenseManager _licenseManager;

		public LicensingController(
			ILicenseManager licenseManager
		)
		{
			_licenseManager = licenseManager;
		}

		[Route("ConsumeLicense")]
		[HttpPost]
		public IActionResult ConsumeLicense([FromForm] string featureName)
		{
			// result is null when the manager returns null or an empty string, because
			// serialization is then skipped.
			string result = ProcessRequestAndGetResult(licenseManager =>
				licenseManager.ConsumeLicense(featureName));

			return Content(result, "text/xml", Encoding.UTF8);
		}

		[Route("GetServerInfo")]
		[HttpGet, HttpPost]
		public IActionResult GetServerInfo()
		{
			string result = ProcessRequestAndGetResult(licenseManager => licenseManager.GetServerInfo());

			return Content(result, "text/xml", Encoding.UTF8);
		}

		[Route("GetFeatureTree")]
		[HttpGet, HttpPost]
		public IActionResult GetFeatureTree()
		{
			string result = ProcessRequestAndGetResult(licenseManager => licenseManager.GetFeatureTree());

			return Content(result, "text/xml", Encoding.UTF8);
		}

		[Route("UpdateFeatureTree")]
		[HttpPost]
		public void UpdateFeatureTree([FromForm] string encryptedFeatureTree)
		{
			ProcessRequest(licenseManager =>
				{
					licenseManager.UpdateFeatureTree(encryptedFeatureTree);
				});
		}

		[Route("ImportFeatureLicense")]
		[HttpPost]
		public void ImportFeatureLicense([FromForm] string encryptedFeatureLicense)
		{
			ProcessRequest(licenseManager =>
				{
					licenseManager.ImportFeatureLicense(encryptedFeatureLicense);
				});
		}

		private string ProcessRequestAndGetResult(Func<ILicenseManager, string> operationHandler)
		{
			try
			{
				// Serializing a string with XmlSerializer produces a root element named string in
				// the given default namespace.
				XmlSerializer xs = new XmlSerializer(typeof(string), "http://tempuri.org/");
				XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();

				// Supplying an explicit namespace set with an empty prefix writes the namespace as
				// the default xmlns and leaves out the xsi and xsd declarations the serializer
				// would otherwise add.
				namespaces.Add(string.Empty, "http://tempuri.org/");

				string value = operationHandler(_licenseManager);

				// Empty results return null, so no XML declaration or empty string element is
				// produced.
				if (string.IsNullOrEmpty(value))
				{
					return null;
				}

				// NewLineHandling.None writes newlines inside the value unchanged instead of
				// normalizing them.
				XmlWriterSettings settings = new XmlWriterSettings()
				{
					NewLineChars = "\r\n",
					NewLineHandling = NewLineHandling.None,
					Encoding = Encoding.UTF8
				};

				// A plain StringWriter reports UTF-16, which would make the XML declaration say
				// utf-16. This writer makes the declaration match the UTF-8 content type used by
				// the callers.
				using (Utf8StringWriter stringWriter = new Utf8StringWriter())
				using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter, settings))
				{
					xs.Serialize(xmlWriter, value, namespaces);
					
					return stringWriter.ToString();
				}
			}
			catch (InnovatorServerException e)
			{
				// The new message is the full type name of the caught exception, so the exception
				// filter can tell which server exception occurred.
				throw new InvalidOperationException(e.GetType().FullName, e);
			}
		}

		/// <summary>
		/// StringWriter that reports UTF-8 and CRLF newlines, so the writer's declaration and line
		/// endings agree with the XmlWriterSettings above.
		/// </summary>
		private class Utf8StringWriter : StringWriter
		{
			public override Encoding Encoding => Encoding.UTF8;

			public override string NewLine => "\r\n";
		}

		private void ProcessRequest(Action<ILicenseManager> operationHandler)
		{
			try
			{
				operationHandler(_licenseManager);
			}
			catch (InnovatorServerException e)
			{
				throw new InvalidOperationException(e.GetType().FullName, e);
			}
		}
	}
}
