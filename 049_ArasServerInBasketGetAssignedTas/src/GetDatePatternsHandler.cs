/*
 * Handles GetDatePatterns by returning UI date patterns for the scheduled start and due properties
 * of the Activity2 item type, plus the session locale. The start and due patterns are read from
 * the property cache, keyed by the Activity2 type id, unless ProjectTasks is "-1". Both patterns
 * are then converted through the server connection's I18N session context, and the result is
 * returned as a tuple.
 */
using System;
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.InBasket.GetAssignedTasksInternal
{
    internal sealed class GetDatePatternsHandler : IActionHandler<GetDatePatterns, (string edtPatternValue, string ddtPatternValue, string locale)>
    {
        private readonly Aras.Server.Core.ICacheItemType _cacheItemType;
        private readonly Aras.Server.Core.ICacheProperties _cacheProperties;
        private readonly IServerConnection _iomConnection;

        public GetDatePatternsHandler(Aras.Server.Core.ICacheItemType cacheItemType, Aras.Server.Core.ICacheProperties cacheProperties, IServerConnection iomConnection)
        {
            _cacheItemType = cacheItemType;
            _cacheProperties = cacheProperties;
            _iomConnection = iomConnection;
        }

        public (string edtPatternValue, string ddtPatternValue, string locale) Invoke(GetDatePatterns action)
        {
            var showDates = action.ProjectTasks;
            var edtPattern = string.Empty;
            var ddtPattern = string.Empty;

            // An exact ordinal match on "-1" skips the cache lookups, so both patterns stay empty
            // before conversion.
            if (!string.Equals(showDates, "-1", StringComparison.Ordinal))
            {
                // The type id, not its name, is the key the property cache needs.
                var activity2Id = _cacheItemType.GetItemType(Aras.Server.Core.CriteriaType.Name, "Activity2").Id;
                // Only a missing date_start_sched property raises InnovatorServerException here.
                var edtProperty = _cacheProperties.GetPropertyInfo(activity2Id, "date_start_sched") ?? throw new InnovatorServerException("Property date_start_sched is not found");
                var ddtProperty = _cacheProperties.GetPropertyInfo(activity2Id, "date_due_sched");

                edtPattern = edtProperty.Pattern;
                ddtPattern = ddtProperty.Pattern;
            }

            var context = new Innovator(_iomConnection).getI18NSessionContext();

            // Tuple order is start pattern, due pattern, locale.
            return (context.GetUIDatePattern(edtPattern), context.GetUIDatePattern(ddtPattern), context.GetLocale());
        }
    }
}
