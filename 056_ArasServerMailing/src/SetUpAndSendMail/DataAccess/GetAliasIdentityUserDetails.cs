/*
 * Request carrying two XML documents and an identity element, answered with a sender email and
 * display name.
 */
namespace Aras.Server.Mailing.SetUpAndSendMail.DataAccess;

using System.Xml;

using Aras.Mediator;

internal sealed record GetAliasIdentityUserDetails(
	XmlDocument tmpDom1,
	XmlDocument tmpDom2,
	XmlElement identity
) : IAction<(string fromUserEmail, string fromDisplayName)>;
