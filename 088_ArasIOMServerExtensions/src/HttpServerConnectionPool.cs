using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Aras.IOM.ServerExtensions.Extensions;
using Aras.Veracode;
using Microsoft.Extensions.Logging;

namespace Aras.IOM.ServerExtensions
{
	/// <summary>
	/// Keeps one logged-in connection per connection id, database and user until disposed.
	/// </summary>
	internal class HttpServerConnectionPool : IServerConnectionPool, IDisposable
	{
		private readonly IHttpServerConnectionManager _serverConnectionManager;
		private readonly ILogger<HttpServerConnectionPool> _logger;
		private readonly ConcurrentDictionary<string, HttpServerConnection> _serverConnections =
			new ConcurrentDictionary<string, HttpServerConnection>();

		public HttpServerConnectionPool(IHttpServerConnectionManager serverConnectionManager, ILogger<HttpServerConnectionPool> logger)
		{
			_serverConnectionManager = serverConnectionManager ?? throw new ArgumentNullException(nameof(serverConnectionManager));
			_logger = logger ?? throw new ArgumentNullException(nameof(logger));
		}

		public IServerConnection GetServerConnection(string connectionId, string database, string userName)
		{
			// Example: "c1", "Main" and "admin" give "c1:Main:admin". Unlike the authenticator
			// cache, case matters here.
			var key = BuildConnectionKey(connectionId, database, userName);

			// If creation throws, nothing is stored, and the next call for the same key tries
			// again.
			return _serverConnections.GetOrAdd(key, _ =>
			{
				return _serverConnectionManager.CreateConnection(database, userName);
			});
		}

		public void Dispose()
		{
			foreach (KeyValuePair<string, HttpServerConnection> pair in _serverConnections)
			{
				// Only InvalidOperationException is logged and skipped, so one failing logout does
				// not stop the others from closing.
				try
				{
					_logger.CloseInnovatorServerConnection(pair.Key.SanitizeString());
					_serverConnectionManager.CloseConnection(pair.Value);
				}
				catch (InvalidOperationException ex)
				{
					_logger.CloseInnovatorServerConnectionFailed(pair.Key.SanitizeString(), ex);
				}
			}
			_serverConnections.Clear();
		}

		private static string BuildConnectionKey(string connectionId, string database, string userName)
		{
			return $"{connectionId}:{database}:{userName}";
		}
	}
}
