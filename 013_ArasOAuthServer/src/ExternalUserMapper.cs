/*
 * Runs the registered external-user mappers in order until one reports success, and returns
 * whatever mapping result is then stored on the shared context.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Aras.OAuth.Server.Infrastructure;

namespace Aras.OAuth.Server
{
    internal class ExternalUserMapper
    {
        private readonly IEnumerable<IExternalUserMapper> _mappers;

        public ExternalUserMapper(IEnumerable<IExternalUserMapper> mappers)
        {
            _mappers = mappers;
        }

        internal async Task<ExternalUserMappingResult> MapExternalUserAsync(ExternalUserMappingContext context)
        {
            // Cleared first so a result left from an earlier use of the same context is not
            // returned; with no mappers the result is null.
            context.ExternalUserMappingResult = null;
            foreach (var mapper in _mappers)
            {
                var result = await mapper.TryMapExternalUserAsync(context);
                // The first mapper returning true wins, and later mappers are not called.
                if(result)
                {
                    break;
                }
            }
            return context.ExternalUserMappingResult;
        }
    }
}
