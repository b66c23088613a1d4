/*
 * Plain settable strings for a token request: endpoint, client id, user name, password and
 * database. Nothing here checks them.
 */
namespace Aras.IOM.OAuth
{
    internal class PasswordTokenProviderOptions
    {
        internal string TokenEndpoint { get; set; }

        internal string ClientId { get; set; }

        internal string UserName { get; set; }

        internal string Password { get; set; }

        internal string Database { get; set; }
    }
}
