/*
 * Page model that gives Razor pages access to the server configuration. It exposes the request
 * directory, case-insensitive lookups of operating parameters, the request base URL, the assembly
 * version, and a URL-encoded salt for cached-content URLs. The constructor loads the configuration
 * XML once and fills in missing DB-Connection ids, and GetConfigKey later reads from that same
 * document.
 */
using System;
using System.Reflection;
using System.Xml;
using Aras.Web.Configuration;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace Aras.Client.pages
{
#pragma warning disable CA1016
	public class UtilsModel : PageModel
	{
		private readonly XmlDocument _configXml;

		public ClientConfig ClientConfig { get; }
		public string RequestDir { get; }
		public string RequestPath { get; }
		public UtilsModel(string requestUri)
		{
			if (string.IsNullOrEmpty(requestUri))
			{
				throw new ArgumentNullException(nameof(requestUri));
			}

			// Keeps everything before the last "/". For example, "/Client/pages/x" gives
			// "/Client/pages". The URI must contain a "/" for Substring to succeed.
			RequestDir = requestUri.Substring(0, requestUri.LastIndexOf(@"/", StringComparison.InvariantCulture));

			ClientConfig = ClientConfig.GetServerConfig();
			_configXml = ClientConfig.GetXmlConfig();

			// A DB-Connection that has a database attribute but no id gets the database name as
			// its id.
			XmlNodeList xmlDbConnectionList = _configXml.SelectNodes("/Innovator/DB-Connection[@database]");
			foreach (XmlElement xmlDbConnection in xmlDbConnectionList)
			{
				if (string.IsNullOrEmpty(xmlDbConnection.GetAttribute("id")))
				{
					xmlDbConnection.SetAttribute("id", xmlDbConnection.GetAttribute("database"));
				}
			}
		}

		public string GetConfigKey(string inKey)
		{
			if (string.IsNullOrEmpty(inKey))
			{
				throw new ArgumentNullException(nameof(inKey));
			}

			var outValue = "";
			var key = inKey.ToLowerInvariant();
			if (key == "product_name")
			{
				// For product_name, the value is the "product_name" attribute of UI-Tailoring, or
				// empty if that element is absent.
				var node = (XmlElement)_configXml.SelectSingleNode("/Innovator/UI-Tailoring");
				outValue = (node == null) ? string.Empty : node.GetAttribute(key);
			}
			else
			{
				// translate lowercases ASCII letters on both sides, so a stored key such as
				// "Client_Timeout" matches the lowercased "client_timeout".
				var node = (XmlElement)_configXml.SelectSingleNode("/Innovator/operating_parameter[translate(@key, 'ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789_-', 'abcdefghijklmnopqrstuvwxyz0123456789_-')=translate('" + key + "', 'ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789_-', 'abcdefghijklmnopqrstuvwxyz0123456789_-')]");
				if (node == null)
				{
					node = (XmlElement)_configXml.SelectSingleNode("/Innovator/operating_parameter[@key='" + key + "']");
					outValue = (node == null) ? string.Empty : node.GetAttribute("value");
				}
				else
				{
					outValue = node.GetAttribute("value");
				}
			}
			return outValue;
		}

		public static string GetRequestUrl(HttpRequest request)
		{
			var requestDisplayUrl = request.GetDisplayUrl();
			return requestDisplayUrl.Substring(0, requestDisplayUrl.LastIndexOf(@"/", StringComparison.InvariantCulture));
		}

		public static string ClientVersion
		{
			get
			{
				var assembly = Assembly.GetExecutingAssembly();
				var assemblyName = assembly.GetName();
				var v = assemblyName.Version;

				return v.ToString();
			}
		}

		/// <summary>
		/// Produces "X-salt=" followed by the URL-encoded salt and then "-X".
		/// </summary>
		public string FullSaltForCachedContent => "X-salt=" + System.Web.HttpUtility.UrlEncode(ClientConfig.SaltForCachedUrls) + "-X";
	}
}

#pragma warning restore CA1016
