/*
 * Request taking sender and target identity, answered with two XML documents and two strings.
 */
namespace Aras.Server.Mailing.SetUpAndSendMail.DataAccess;

using System.Xml;

using Aras.Mediator;

internal sealed record GetUserMailDetails(string fromUser, string to_identity)
	: IAction<(XmlDocument dom, XmlDocument ndomLogical, string stxpath_menu, string user_id)>;
