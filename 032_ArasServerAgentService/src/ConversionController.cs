/*
 * Exposes a POST action at Conversion/Start that queues a forced conversion run. It takes a task
 * id and rule name from the form and takes the database from the request's token validation info.
 * It picks a matching processing cycle and adds a ConversionForceModeTaskInfo to the
 * AsyncCollection that ConversionForceModeBackgroundService drains. The response is 202 Accepted
 * without waiting for the conversion, or 404 when no cycle fits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aras.ConversionFramework.Settings;
using Aras.OAuth.Model;
using Aras.OAuth.TokenValidation;
using Aras.Server.Agent.Service.Extensions;
using Aras.Veracode;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Nito.AsyncEx;

namespace Aras.Server.Agent.Service
{
    [ApiController]
    [Route("[controller]/[action]")]
    public class ConversionController : ControllerBase
    {
        private readonly IConversionSettings _conversionSettings;
        private readonly AsyncCollection<ConversionForceModeTaskInfo> _conversionForceModeItems;
        private readonly IHostApplicationLifetime _applicationLifetime;
        private readonly ILogger<ConversionController> _logger;

        public ConversionController(
            IConversionSettings conversionSettings,
            IServiceProvider serviceProvider,
            IHostApplicationLifetime applicationLifetime,
            ILogger<ConversionController> logger)
        {
            _conversionSettings = conversionSettings;
            // The queue is resolved from the service provider rather than injected directly;
            // GetService yields null if no such collection is registered.
            _conversionForceModeItems = serviceProvider.GetService<AsyncCollection<ConversionForceModeTaskInfo>>();

            _applicationLifetime = applicationLifetime;
            _logger = logger;
        }

        [HttpPost]
        public IActionResult Start([FromForm] string taskId, [FromForm] string ruleName)
        {
            // The application stopping token is used instead of the request's own abort token, so
            // only a host shutdown cancels the queuing.
            var cancellationToken = _applicationLifetime.ApplicationStopping;

            try
            {
                _logger.StartingForceConversion(taskId.SanitizeString(), ruleName.SanitizeString());

                // The database used for matching comes from the token validation info, not from
                // the form.
                TokenValidationInfo tokenValidationInfo = TokenValidationInfoHelper.Get(HttpContext);
                IProcessingCycleSettings conversionCycle = GetConversionCycle(_conversionSettings.ProcessingCycles, tokenValidationInfo.Database, ruleName);
                if (conversionCycle == null)
                {
                    return NotFound();
                }

                cancellationToken.ThrowIfCancellationRequested();
                ConversionForceModeTaskInfo info = new()
                {
                    ConversionCycleSettings = conversionCycle,
                    TaskId = taskId
                };

                _logger.ForceConversionTaskQueued(
                    info.TaskId.SanitizeString(), 
                    info.ConversionCycleSettings.ConversionRuleName.SanitizeString(), 
                    tokenValidationInfo.Database.SanitizeString()
                );
                // The task returned by AddAsync is not awaited, so Accepted is returned right
                // after the add is started.
                _conversionForceModeItems.AddAsync(info, cancellationToken);

                return new AcceptedResult();
            }
            catch (Exception ex)
            {
                // Every failure, cancellation included, surfaces as an InvalidOperationException
                // carrying the original as its inner exception.
                throw new InvalidOperationException("Cannot process force conversion.", ex);
            }
        }

        /// <summary>
        /// Returns the first cycle matching both the database and a non-empty rule name. Otherwise
        /// it returns the first cycle with an empty rule name regardless of database, or null.
        /// Example: with cycles {DB=A, rule R1} and {DB=B, rule ""}, a request from A for rule R2
        /// falls back to the B cycle.
        /// </summary>
        private static IProcessingCycleSettings GetConversionCycle(
            IEnumerable<IProcessingCycleSettings> processingCycles,
            string database,
            string ruleName)
        {
            // The sequence is materialized once because it may be searched twice.
            List<IProcessingCycleSettings> conversionCycleSettings = processingCycles.ToList();
            IProcessingCycleSettings conversionCycle = null;
            if (!string.IsNullOrEmpty(ruleName))
            {
                conversionCycle = conversionCycleSettings
                    .FirstOrDefault(settings => settings.DB == database && settings.ConversionRuleName == ruleName);
            }
            conversionCycle ??= conversionCycleSettings
                .FirstOrDefault(settings => string.IsNullOrEmpty(settings.ConversionRuleName));

            return conversionCycle;
        }
    }
}
