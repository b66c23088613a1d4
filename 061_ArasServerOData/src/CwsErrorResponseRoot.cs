/*
 * Wraps a single CwsErrorResponse under its Error property.
 */
namespace Aras.Server.OData
{
    internal class CwsErrorResponseRoot
    {
        public CwsErrorResponse Error { get; set; }
    }
}
