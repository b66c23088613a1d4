/*
 * Immutable holder for an OData reply's status code, content type and body text. Its members are
 * explicit IODataResponseData implementations, so they are reachable only through that interface.
 */
namespace Aras.Vault.Server
{
    internal class ODataResponseData : IODataResponseData
	{
		private readonly int _statusCode;
		private readonly string _contentType;
		private readonly string _outputMessage;

		internal ODataResponseData(
			int statusCode,
			string contentType,
			string outputMessage
		) {
			_statusCode = statusCode;
			_contentType = contentType;
			_outputMessage = outputMessage;
		}

		int IODataResponseData.StatusCode => _statusCode;
		string IODataResponseData.ContentType => _contentType;
		string IODataResponseData.OutputMessage => _outputMessage;
    }
}
