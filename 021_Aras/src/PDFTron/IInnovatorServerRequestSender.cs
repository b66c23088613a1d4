/*
 * Sends an action and body to a server database, returning the response text.
 */
using System;

namespace Aras.PDFTron
{
    internal interface IInnovatorServerRequestSender
    {
        string SendRequest(Uri innovatorServerUri, string dbName, string action, string body);
    }
}
