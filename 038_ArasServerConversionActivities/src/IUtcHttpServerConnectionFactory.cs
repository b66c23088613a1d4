/*
 * Declares two ways to build an HttpServerConnection: one from a user name and password, the other
 * from a user name with an optional initial token that defaults to null.
 */
using Aras.IOM;

namespace Aras.Server.Conversion.Activities
{
    internal interface IUtcHttpServerConnectionFactory
    {
        HttpServerConnection CreateByPassword(
            string innovatorServerUrl,
            string database,
            string userName,
            string userPassword);

        HttpServerConnection Create(
            string innovatorServerUrl,
            string database,
            string userName,
            string initialToken = null);
    }
}
