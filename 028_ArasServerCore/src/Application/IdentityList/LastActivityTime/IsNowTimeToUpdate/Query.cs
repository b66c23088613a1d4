/*
 * Decides whether a last activity time is old enough to write again. The configured update
 * interval is added to the last activity time and the sum is compared with the current time.
 */
using System;
using Aras.Server.Core;

namespace Aras.Server.Core.Application.IdentityList.LastActivityTime.IsNowTimeToUpdate
{
    internal class Query : IQuery<Request, Response>
    {
        private readonly Application.IdentityList.Configuration.GetConfigurationQuery _getConfigurationQuery;

        public Query(
            Application.IdentityList.Configuration.GetConfigurationQuery getConfigurationQuery)
        {
            _getConfigurationQuery = getConfigurationQuery;
        }

        public Response Ask(Request request)
        {
            return new Response(NowIsTimeToUpdate(request.LastActivityTime, request.CurrentTime));
        }

        private bool NowIsTimeToUpdate(DateTime lastActivityTime, DateTime currentTime)
        {
            // Configuration is requested on every call rather than held by this query.
            var interval = GetLastActivityTimeUpdateInterval();
            // DateTime.Add throws ArgumentOutOfRangeException if the sum passes DateTime.MaxValue.
            var nextUpdateTime = lastActivityTime.Add(interval);
            // The comparison is inclusive. With a last time of 10:00 and a 5-minute interval the
            // next time is 10:05, so 10:05 gives true and 10:04:59 gives false.
            return currentTime >= nextUpdateTime;
        }

        private TimeSpan GetLastActivityTimeUpdateInterval()
        {
            var getConfigurationRequest = new Application.IdentityList.Configuration.Request();
            var getConfigurationResponse = _getConfigurationQuery.Ask(getConfigurationRequest);
            return getConfigurationResponse.LastActivityTimeUpdateInterval;
        }
    }

    internal class Request
    {
        public DateTime LastActivityTime { get; }
        public DateTime CurrentTime { get; }

        /// <summary>
        /// Both times are compared as given; Refresh.Command passes UTC values for both.
        /// </summary>
        public Request(DateTime lastActivityTime, DateTime currentTime)
        {
            LastActivityTime = lastActivityTime;
            CurrentTime = currentTime;
        }
    }

    internal class Response
    {
        public bool IsNowTimeToUpdate { get; }

        public Response(bool isNowTimeToUpdate)
        {
            IsNowTimeToUpdate = isNowTimeToUpdate;
        }
    }
}
