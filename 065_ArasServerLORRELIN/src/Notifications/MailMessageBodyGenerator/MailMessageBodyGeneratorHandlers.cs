/*
 * Declares two immutable action records for mail bodies: one carries an XSL template string, the
 * other icon flags and an application path.
 */
using System.Xml.Xsl;
using System.Net.Mail;
using System.Collections.Generic;

using Aras.Mediator;

using Aras.Server.Core;


namespace Aras.Server.Lorrelin.Notifications.MailMessageBodyGenerator
{
    internal sealed record CreateXslCompiledTransform(string XslTemplate) : IAction<XslCompiledTransform>;
    /// <summary>
    /// The two icon flags are independent booleans.
    /// </summary>
    internal sealed record GenerateLinkedResourses(bool NeedMessageIcon, bool NeedReplyMessageIcon, string PhysicalApplicationPath) : IAction<List<LinkedResource>>;
}
