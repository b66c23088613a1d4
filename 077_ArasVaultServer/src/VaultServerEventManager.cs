/*
 * Tells the Innovator server, in the background, that vault files have changed. Given file ids and
 * an event type, it reads the vault id from the current HTTP request. A worker task then sends an
 * ApplyItem request with the VaultServerEvent action, naming those ids and the vault. It logs the
 * result or the error and then sends a logoff. Nothing is sent if the id list is empty or no vault
 * id is found.
 */
using System.Security;
using System.Xml;
using Aras.IOM.ServerExtensions.Authentication;
using Aras.Vault.Server.Utils;
using Microsoft.Extensions.Primitives;

namespace Aras.Vault.Server
{
    internal class VaultServerEventManager : IVaultServerEventManager
    {
        private readonly HttpRequest _request;
        private readonly ILogger _logger;
        private readonly IHttpClientFactory _httpClientFactory;

        public VaultServerEventManager(IHttpContextAccessor httpContextAccessor,
            IHttpClientFactory httpClientFactory, ILoggerFactory loggerFactory)
        {
            // The request is taken once here. The vault id is read from it before the background
            // task is started.
            _request = httpContextAccessor.HttpContext.Request;
            _logger = loggerFactory.CreateLogger<VaultServerEventManager>();
            _httpClientFactory = httpClientFactory;
        }

        public Task SendInitiatingEvent(IRequestSender requestSender, Uri innovatorServerUrl, IReadOnlyCollection<string> ids, NotificationEventType notificationType)
        {
            if (!ids.Any())
            {
                return Task.CompletedTask;
            }

            if (!TryGetVaultIdFromRequestHeaders(notificationType, out string vaultId))
            {
                return Task.CompletedTask;
            }

            return Task.Run(async () =>
            {
                // The service is created inside the task and disposed at its end, so it stays
                // alive for both the event call and the logoff call.
                using var httpRequestService = new HttpRequestService(_httpClientFactory);

                try
                {
                    var result = await SendEvent(httpRequestService, requestSender, innovatorServerUrl, vaultId, ids, notificationType);
                    _logger.LogInformation("The event {Event} was sent with result: {Result}", notificationType, result.OuterXml);
                }
                catch (Exception exception)
                {
                    _logger.LogError(exception, "Error occurred during sending {NotificationType} event", notificationType);
                }
                finally
                {
                    // Logoff runs in the finally block, so it is sent whether the event call
                    // succeeded or threw.
                    await Logoff(httpRequestService, requestSender, innovatorServerUrl);
                }
            });
        }

        private static Task<XmlDocument> SendEvent(
            IHttpRequestService httpRequestService,
            IRequestSender requestSender,
            Uri innovatorServerUrl,
            string vaultId,
            IEnumerable<string> ids,
            NotificationEventType notificationType)
        {
            // The ids are joined with commas and both values are XML-escaped, so ids a and b give
            // idlist='a,b'. The event attribute comes from the notification type.
            var query =
                $@"<Item type='File' action='VaultServerEvent' idlist='{SecurityElement.Escape(string.Join(",", ids))}' event='{NotificationEventHelper.EventName(notificationType)}'>
	<Relationships>
		<Item type='Located'>
			<related_id>
				<Item type='Vault' id='{SecurityElement.Escape(vaultId)}'/>
			</related_id>
		</Item>
	</Relationships>
</Item>";

            var headers = new List<KeyValuePair<string, string>>
            {
                KeyValuePair.Create("SOAPAction", "ApplyItem"),
                KeyValuePair.Create("LIKEVALIDATEUSER", "1")
            };

            return httpRequestService.SendRequestAsync(requestSender, innovatorServerUrl, query, headers);
        }

        private static async Task Logoff(
            IHttpRequestService httpRequestService,
            IRequestSender requestSender,
            Uri innovatorServerUrl)
        {
            var headers = new List<KeyValuePair<string, string>>
            {
                KeyValuePair.Create("SOAPAction", "Logoff")
            };
            // The logoff uses the same request sender and server URL as the event.
            await httpRequestService.SendRequestAsync(requestSender, innovatorServerUrl, "<logoff skip_unlock='1'/>", headers);
        }

        private bool TryGetVaultIdFromRequestHeaders(NotificationEventType notificationType, out string vaultId)
        {
            // The lookup order depends on the event type. OnDemand checks the VAULTID header first
            // and falls back to the query string. OnChange checks the query string first and falls
            // back to the header. Any other type throws ArgumentOutOfRangeException.
            StringValues vaultIdArgument = notificationType switch
            {
                NotificationEventType.OnDemand => _request.Headers.ContainsKey("VAULTID") ? _request.Headers["VAULTID"] : _request.Query["VAULTID"],
                NotificationEventType.OnChange => _request.Query.ContainsKey("VAULTID") ? _request.Query["VAULTID"] : _request.Headers["VAULTID"],
                _ => throw new ArgumentOutOfRangeException(nameof(notificationType))
            };

            vaultId = vaultIdArgument;
            // If VAULTID is in neither place, the lookup gives empty values. This check is then
            // false, and no event is sent.
            return vaultId != StringValues.Empty;
        }
    }
}
