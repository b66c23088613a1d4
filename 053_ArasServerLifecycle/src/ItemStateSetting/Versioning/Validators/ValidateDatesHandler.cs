/*
 * Checks, before items of a versionable type are released, that each item's effective date is not
 * earlier than its release date. When no release date is set, the effective date must not be
 * earlier than today. It fetches the candidate rows through the action processor, walks the data
 * set and throws on the first item that fails.
 */
using System;
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Lifecycle.Abstractions.Internal.ItemStateSetting.Versioning.Validators;
using Aras.Server.Lifecycle.Abstractions.Internal.ItemStateSetting.Versioning.Validators.DataAccess;
using Microsoft.VisualBasic.CompilerServices;

namespace Aras.Server.Lifecycle.ItemStateSetting.Versioning.Validators {
    internal sealed class ValidateDatesHandler : IActionHandler<ValidateDates> {
        private readonly IActionProcessor _actionProcessor;
        private readonly IErrorLookup _errorLookup;
        private readonly ISessionI18nProvider _sessionI18NProvider;

        public ValidateDatesHandler(
            IActionProcessor actionProcessor,
            IErrorLookup errorLookup,
            ISessionI18nProvider sessionI18NProvider) {
            _actionProcessor = actionProcessor;
            _errorLookup = errorLookup;
            _sessionI18NProvider = sessionI18NProvider;
        }

        public void Invoke(ValidateDates action) {
            ItemTypeInfo itemTypeDef = action.ItemTypeDef;
            IList<string> idlist = action.Idlist;
            LifeCycleStateInfo lifeCycleState = action.LifeCycleState;

            // Nothing is checked for non-versionable types or for states that do not set the
            // released flag.
            if (!itemTypeDef.IsVersionable || !lifeCycleState.SetIsReleased) {
                return;
            }
            IInnovatorDataSet rs = _actionProcessor.Process<IInnovatorDataSet>(new QueryReleaseAndEffectiveDatesFromDb(itemTypeDef, idlist));
            DateTime effectiveDate, releaseDate;

            while (!rs.Eof) {
                string itemId = rs.GetValue<string>("id");
                effectiveDate = Conversions.ToDate(rs["effective_date"]);
                // Milliseconds are stripped from both dates so they compare at whole-second
                // precision; 10:00:00.500 becomes 10:00:00.000.
                effectiveDate = effectiveDate.AddMilliseconds(-effectiveDate.Millisecond);
                bool isReleaseDateExist = !rs.IsNull("release_date");
                if (isReleaseDateExist) {
                    releaseDate = Conversions.ToDate(rs["release_date"]);
                    releaseDate = releaseDate.AddMilliseconds(-releaseDate.Millisecond);
                } else {
                    // Without a release date the bound is midnight of the current UTC day, so an
                    // effective date anywhere in today passes and one from yesterday fails.
                    releaseDate = DateTime.UtcNow.Date;
                }
                if (effectiveDate < releaseDate) {
                    // The failure reason records which bound was broken: the stored release date
                    // or the current day.
                    InvalidEffectiveDateValueException.FailureReason reason =
                        isReleaseDateExist ? InvalidEffectiveDateValueException.FailureReason.ShouldBeGreater : InvalidEffectiveDateValueException.FailureReason.ShouldBeGreaterOrEqualsCurrent;
                    throw InvalidEffectiveDateValueException.Create(_errorLookup, reason, effectiveDate, new FailedItemDetails(itemTypeDef.Name, CriteriaType.Id, itemId), _sessionI18NProvider.GetSessionI18nContext());
                }

                rs.MoveNext();
            }
        }
    }
}
