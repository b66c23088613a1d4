/*
 * Holds the single error text that the error page shows.
 */
namespace Aras.OAuth.Server
{
    public class ErrorViewModel
    {
        public string ErrorDescription { get; set; }
    }
}
