/*
 * Plain data object carrying an error code and a message.
 */
namespace Aras.Server.OData
{
    internal class CwsErrorResponse
    {
        public int Code { get; set; }
        public string Message { get; set; }
    }
}
