/*
 * Request with two XML documents and a target identity string, answered with an XmlElement or
 * null.
 */
namespace Aras.Server.Mailing.SetUpAndSendMail.DataAccess;

using System.Xml;

using Aras.Mediator;

internal sealed record GetGroupIdentityUserDetails(
	XmlDocument tmpDom1, XmlDocument tmpDom2, string to_identity) : IAction<XmlElement?>;
