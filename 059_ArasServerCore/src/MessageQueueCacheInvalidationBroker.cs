/*
 * Invalidation broker that clears the local cache, broadcasts the change through a messenger, and
 * applies messages received from the messenger to the local cache. Both Invalidate overloads first
 * make sure the messenger is listening, so this node is receiving before it sends. A full clear is
 * sent as INVALIDATE_ALL, and an id list is sent as the type name followed by pipe-separated ids.
 */
using System.Collections.Generic;
using System.Text;
using Microsoft.Extensions.Logging;

namespace Aras.Server.Core
{
    internal class MessageQueueCacheInvalidationBroker : CacheInvalidationBrokerBase
    {
        private readonly IMessenger _messenger;
        private readonly ILogger _logger;

        private const string InvalidateAllMessage = "INVALIDATE_ALL";

        internal MessageQueueCacheInvalidationBroker(ICacheManager cacheManager,
            CacheSegmentType cacheSegmentType,
            IMessenger messenger,
            ILogger<MessageQueueCacheInvalidationBroker> logger
        ) : base(cacheManager, cacheSegmentType)
        {
            _messenger = messenger;
            _logger = logger;
        }

        public override void Invalidate()
        {
            EnsureInvalidationInitialized();

            ClearCache();
            _messenger.Send(InvalidateAllMessage);
        }

        public override void Invalidate(string typeName, List<string> idlist)
        {
            EnsureInvalidationInitialized();

            RemoveFromCache(idlist);

            var message = BuildInvalidationMessage(typeName, idlist);

            _messenger.Send(message);
        }

        public override void EnsureInvalidationInitialized()
        {
            if (!_messenger.IsListening())
            {
                // Listening is started only if it is not already running. MessageReceivedCallback
                // handles incoming messages, and ClearCache is passed as the second callback.
                _messenger.EnsureListeningStarted(MessageReceivedCallback, () => ClearCache());
            }
        }

        private static string BuildInvalidationMessage(string typeName, List<string> idlist)
        {
            // itemtype|id1|id2
            var sb = new StringBuilder(typeName);
            // For example, type "Part" with ids A and B gives "Part|A|B", and an empty id list
            // gives just "Part".
            foreach (var id in idlist)
            {
                sb.Append('|');
                sb.Append(id);
            }

            return sb.ToString();
        }

        private List<string> ParseInvalidationMessage(string invalidationMessage)
        {
            var invalidationElements = invalidationMessage.Split('|');
            // A message with no pipe is logged but not rejected. The slice below then yields an
            // empty list, so nothing is removed.
            if (invalidationElements.Length < 2)
            {
                _logger.UnhandledException(
                    new System.ArgumentException("Message string does not contain an ItemType and at least one ID: " + invalidationMessage),
                    "ParseListenerString exception");
            }
            // Drops the first element, the type name, and keeps only the ids; for example,
            // "Part|A|B" gives A and B.
            return new List<string>(invalidationElements[1..]);
        }

        private void MessageReceivedCallback(string message)
        {
            if (message == InvalidateAllMessage)
            {
                ClearCache();
                return;
            }

            var idList = ParseInvalidationMessage(message);

            RemoveFromCache(idList);
        }
    }
}
