/*
 * Runs a conversion task given as AML, either at once or by queueing it with the conversion
 * planner. Convert reads an optional JSON context from the task's conversion_context element and
 * logs in to the Innovator server with an impersonation token for the named user and database. In
 * the queued case, a closure takes over the login connection and returns an empty result to the
 * caller. After running, a second connection built from the calling request's token reports the
 * outcome through the HandleConversionResult action. Metrics and trace activities record waiting
 * and processing time per converter.
 */
using Aras.ConversionFramework.ConversionServer.Configuration;
using Aras.ConversionFramework.Converter;
using Aras.ConversionFramework.Diagnostics;
using Aras.ConversionFramework.Exceptions;
using Aras.ConversionFramework.Models;
using Aras.ConversionFramework.Models.DAL;
using Aras.ConversionFramework.TaskProcessing;
using Aras.Common;
using Aras.IOM;
using Aras.IOM.OAuth;
using Aras.IOM.ServerExtensions;
using Aras.IOM.ServerExtensions.Authentication;
using Aras.IOM.ServerExtensions.ServerConnection;
using Aras.OAuth.Configuration;
using Aras.OAuth.Model;
using Aras.OAuth.TokenValidation;
using Aras.Veracode;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Runtime.Caching;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml;

namespace Aras.ConversionFramework
{
    internal class ConversionService : IConversionService
    {
        /// <summary>
        /// Process-wide flag passed to every SandboxFolder. Only the exact app setting value "true"
        /// turns it on.
        /// </summary>
        private static volatile bool _isRelaxSandboxFolder;
        private static volatile bool _isRelaxSandboxFolderAppSettingsApplied;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly ILogger<ConversionService> _logger;
        private readonly ITempFolderService _tempFolderService;
        private readonly VaultUrlType _vaultUrlType;
        private readonly IConversionPlanner _conversionPlanner;
        private readonly KeepAliveManager _keepAliveManager;
        private readonly ILoggerFactory _loggerFactory;
        private readonly MetricContainer _metricContainer;

        public ConversionService(IHttpContextAccessor httpContextAccessor,
            ILogger<ConversionService> logger, IConfiguration configuration, ITempFolderService tempFolderService,
            IConversionPlanner conversionPlanner, KeepAliveManager keepAliveManager, ILoggerFactory loggerFactory, MetricContainer metricContainer)
        {
            _httpContextAccessor = httpContextAccessor;
            _logger = logger;

            // The app setting is read by the first instance constructed; later instances reuse the
            // cached value.
            if (!_isRelaxSandboxFolderAppSettingsApplied)
            {
                _isRelaxSandboxFolder = System.Configuration.ConfigurationManager.AppSettings["RelaxSandboxFolderDeletion"] == "true";
                _isRelaxSandboxFolderAppSettingsApplied = true;
            }

            // Vault URL type from the DefaultVaultUrlType setting, applied to each connection this
            // service logs in.
            _vaultUrlType = configuration.GetValue<VaultUrlType>("DefaultVaultUrlType");
            _tempFolderService = tempFolderService;
            _conversionPlanner = conversionPlanner;
            _keepAliveManager = keepAliveManager;
            _loggerFactory = loggerFactory;
            _metricContainer = metricContainer;
        }

        ///<inheritdoc cref="IConversionService.Convert"/>
        public FileConversionResultCollection Convert(string taskAML)
        {
            using var _ = _logger.BeginScope("Conversion task handling");
            HttpServerConnection connection = null;
            // Cleared only by StartConversionTask, which hands the connection to the queued
            // closure. Otherwise the finally block logs out and disposes it, even when an
            // exception is thrown.
            var doLogout = true;
            try
            {
                var context = GetContext(taskAML);
                // Without a context, the user name and database are passed on as null.
                var connectionData = GetConnectionData(context?.Credentials?.UserName, context?.Credentials?.Database);
                connection = CreateConnection(connectionData);
                var task = ConstructConversionTask(taskAML, connection);
                using var ___ = _logger.BeginScope(
                    "Run conversion task. Task Id: {TaskId}, File Id: {FileId}, File Type: {FileType}, Converter Name: {ConverterName}",
                    task.ID.SanitizeString(), task.FileID.SanitizeString(), task.FileType.SanitizeString(), task.Rule.ConverterType.Name.SanitizeString());
                // Nonblocking mode applies only when a context exists and explicitly enables it; a
                // null context runs synchronously.
                if (context?.EnableNonblockingMode == true)
                {
                    // The full URL of the current request is given to the keep-alive manager
                    // before the task is queued.
                    var absoluteUri = new Uri(this._httpContextAccessor.HttpContext.Request.GetDisplayUrl());
                    _keepAliveManager.EnableKeepAlive(absoluteUri);
                    return StartConversionTask(task, connection, out doLogout);
                }
                return RunConversionTask(task, connection);
            }
            finally
            {
                if (doLogout)
                {
                    connection?.Logout();
                    connection?.Dispose();
                }
            }
        }

        private HttpServerConnection CreateConnection(ConnectionData connectionData)
        {
            try
            {
                _logger.LogTrace("Creating connection");
                var connection = GetConnectionToInnovatorServer(connectionData);
                _logger.LogTrace("Connection created");
                return connection;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to create connection");
                throw;
            }
        }

        private HttpServerConnection GetConnectionToInnovatorServer(ConnectionData connectionData)
        {
            // Checked before any discovery, token or login work is done.
            if (connectionData.InnovatorUri == null)
            {
                throw new ArgumentException("No Innovator Uri");
            }

            var connection = CreateHttpServerConnection(connectionData);
            connection.DefaultVaultUrlType = _vaultUrlType;
            var result = connection.Login();
            // A login error item is turned into an ItemErrorException, so a connection is returned
            // only after a successful login.
            if (result.isError())
            {
                throw new ItemErrorException(result);
            }
            return connection;
        }

        private static HttpServerConnection CreateHttpServerConnection(ConnectionData connectionData)
        {
            // The discovery document supplies the token endpoint and protocol type. The token
            // provider impersonates the given user in the given database, and the optional token
            // is passed through to the connection.
            var discoveryDocument = connectionData.DiscoveryDocumentProvider.GetDiscoveryDocument();
            var tokenProvider = connectionData.TokenProviderFactory.CreateImpersonateTokenProvider(discoveryDocument.TokenEndpoint, connectionData.User, connectionData.Database);
            return new InternalHttpServerConnection(connectionData.InnovatorUri.AbsoluteUri, null, tokenProvider, discoveryDocument.ProtocolType, null, null, connectionData.Token);
        }

        private ConversionTask ConstructConversionTask(string taskAML, HttpServerConnection connection)
        {
            try
            {
                _logger.LogTrace("Constructing conversion task");
                // The AML is loaded into a new item bound to this connection, so later calls such
                // as apply run in that session.
                var innovator = new Innovator(connection);
                var itemTask = innovator.newItem();
                itemTask.loadAML(taskAML);
                var task = new ConversionTask()
                {
                    Item = itemTask,
                };
                _logger.LogTrace("Conversion task constructed");
                return task;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to construct conversion task");
                throw;
            }
        }

        private FileConversionResultCollection RunConversionTask(ConversionTask task, IServerConnection connection)
        {
            // Captured before the try, so the finally block can report the duration under this
            // converter name even when the run fails.
            var converterName = task.Rule.ConverterType.Name;
            MetricHelper.ConversionTaskProcessingStarted(_metricContainer);
            var stopwatch = Stopwatch.StartNew();
            var isFailed = false;
            using var activity = ConversionTraceUtils.Source.StartActivity("process conversion task", ActivityKind.Internal);
            try
            {
                _logger.LogInformation("Executing conversion task(ID:{TaskID})", task.ID);
                // Each task gets its own sandbox folder name derived from its ID.
                var sandboxFolderPath = _tempFolderService.GetUniqueFolderName(task.ID);
                ConversionTraceUtils.TagConversionTaskProcessing(activity, task.ID, converterName);
                using var converter = ConverterCreator.Create(converterName);
                // Declared after the converter, so the sandbox folder is disposed first when the
                // method exits.
                using var sandboxFolder = new SandboxFolder(sandboxFolderPath, _isRelaxSandboxFolder);
                // The converter's logger is categorized by the converter's concrete type.
                var logger = _loggerFactory.CreateLogger(converter.GetType());
                var context = new ConversionContext(connection, task, logger, sandboxFolderPath);
                var results = converter.Convert(context);
                var convCollection = new FileConversionResultCollection();
                convCollection.AddRange(results);
                _logger.LogInformation("Conversion task(ID:{TaskID}) executed", task.ID);
                return convCollection;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to execute conversion task(ID:{TaskID})", task.ID);
                ConversionTraceUtils.TraceError(activity, ex.Message);
                // Marks the run as failed for the metric reported in finally; the exception itself
                // is rethrown unchanged.
                isFailed = true;
                throw;
            }
            finally
            {
                stopwatch.Stop();
                // Duration is reported in seconds; for example, a 1500 ms run gives 1.5.
                MetricHelper.ConversionTaskProcessingFinished(_metricContainer, stopwatch.Elapsed.TotalSeconds, isFailed, converterName);
            }
        }

        /// <summary>
        /// Set callback for new task to add it to queue 
        /// Send succeed Response
        /// </summary>
        /// <param name="task">Conversion Task</param>
        /// <param name="connection">connection</param>
        /// <param name="doLogout">bool flag that indicates wherther do connection.Logout() or not</param>
        private FileConversionResultCollection StartConversionTask(ConversionTask task, HttpServerConnection connection, out bool doLogout)
        {
            _logger.LogInformation("Conversion task(ID:{TaskID}) queued", task.ID);
            MetricHelper.ConversionTaskWaitingStarted(_metricContainer);
            // Measures the time from queueing until the planner starts the closure.
            var waitTimer = Stopwatch.StartNew();
            /// ! it is inportant to get user's token (and user's data) by using HTTP request first 
            /// cause connection user's data is from  service account
            var currentConnectionData = GetConnectionDataByHttpContext();

            // The closure owns the login connection. It runs the task, then logs out and disposes
            // of the connection, whatever the outcome.
            _conversionPlanner.AddToQueue(() =>
            {
                waitTimer.Stop();
                MetricHelper.ConversionTaskWaitingFinished(_metricContainer, waitTimer.Elapsed.TotalSeconds, task.Rule.ConverterType.Name);
                ConversionTaskResultContext result;
                try
                {
                    var results = RunConversionTask(task, connection);
                    result = new ConversionTaskResultContext(results, null);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Handle error of task(ID:{TaskID})", task.ID);
                    // A failure becomes a result with no files and the exception text, so the
                    // outcome is still reported back.
                    result = new ConversionTaskResultContext(null, ex.ToString());
                }
                finally
                {
                    connection?.Logout();
                    connection?.Dispose();
                }
                HttpServerConnection callbackConnection = null;
                try
                {
                    callbackConnection = CreateConnection(currentConnectionData);
                    // The task item is rebuilt from its XML on the caller's connection, so that
                    // HandleConversionResult is applied under that identity.
                    var taskHandleConnection = ConstructConversionTask(task.Item.dom.OuterXml, callbackConnection);
                    taskHandleConnection.Item.setAction("HandleConversionResult");
                    // The result, files or error text, is sent as JSON in the conversion_result
                    // property.
                    taskHandleConnection.Item.setProperty("conversion_result", JsonSerializer.Serialize(result));
                    var response = taskHandleConnection.Item.apply();
                    if (response.isError())
                    {
                        // An error response is only logged. Exceptions from this reporting step
                        // are not caught here; the finally block only releases the callback
                        // connection.
                        _logger.LogError("Error while completing conversion task(ID:{TaskID}): {ResultItem}", task.ID, response);
                    }
                    _logger.LogInformation("Conversion task(ID:{TaskID}) handled", task.ID);
                }
                finally
                {
                    callbackConnection?.Logout();
                    callbackConnection?.Dispose();
                }
            });
            // Set only after AddToQueue returns. If queueing throws, the caller's flag stays true
            // and Convert's finally releases the connection.
            doLogout = false;
            return new FileConversionResultCollection();
        }

        private ConnectionData GetConnectionDataByHttpContext()
        {
            var tokenInfo = TokenValidationInfoHelper.Get(_httpContextAccessor.HttpContext);
            // Throws when no token validation info is attached to the current HttpContext.
            if (tokenInfo == null)
            {
                throw new InvalidOperationException("TokenValidationInfo is missing in HttpContext.");
            }
            return GetConnectionData(tokenInfo.User, tokenInfo.Database, tokenInfo.Token);
        }

        private ConnectionData GetConnectionData(string userName, string database, string token = null)
        {
            // The Innovator URL comes from the ConversionServer configuration section, not from
            // the request.
            var configConverterSection = (ConversionServerConfigurationSection)ConversionConfigurationManager.GetInstance().GetConverterConfiguration().GetSection("ConversionServer");
            var innovatorUri = configConverterSection.InnovatorServer.Url;
            var discoveryDocumentProvider = new CacheableDiscoveryDocumentProvider(configConverterSection.InnovatorServer.Url.AbsoluteUri, null, null, null);
            // The factory is built from the ClientConfiguration in the current HttpContext's app
            // state, so this also reads the request context.
            var tokenProviderFactory = new TokenProviderFactory(_httpContextAccessor.HttpContext.GetAppState<ClientConfiguration>());
            return new ConnectionData
            (
                User: userName,
                Database: database,
                Token: token,
                InnovatorUri: innovatorUri,
                DiscoveryDocumentProvider: discoveryDocumentProvider,
                TokenProviderFactory: tokenProviderFactory
            );
        }

        private static ConversionTaskHandleContext GetContext(string taskAml)
        {
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(taskAml);
            // Only the first matching ConversionTask item's conversion_context element is read.
            // Empty text means no context, and Convert then logs in with a null user and database
            // and runs synchronously.
            var context = xmlDoc.SelectSingleNode(@"//Item[@type=""ConversionTask""]/conversion_context").InnerText;
            if (string.IsNullOrEmpty(context))
            {
                return null;
            }

            var taskHandleContext = JsonSerializer.Deserialize<ConversionTaskHandleContext>(context);
            return taskHandleContext;
        }

        /// <summary>
        /// Everything needed to open a connection for one user. Token is null when the data comes
        /// from the task context instead of the request.
        /// </summary>
        private record ConnectionData(string User, string Database, string Token, Uri InnovatorUri, IDiscoveryDocumentProvider DiscoveryDocumentProvider, ITokenProviderFactory TokenProviderFactory);
    }
}
