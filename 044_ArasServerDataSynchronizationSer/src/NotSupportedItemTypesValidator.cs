/*
 * Checks item type names against a supplied set of unsupported names and returns a result listing
 * those that matched.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.DataSynchronizationServices
{
    internal interface INotSupportedItemTypesValidator
    {
        NotSupportedItemTypesValidationResult Validate(IEnumerable<string> itemTypeNames);
    }

    internal class NotSupportedItemTypesValidator : INotSupportedItemTypesValidator
    {
        private readonly IReadOnlyCollection<string> _notSupportedItemTypeNames;
        
        public NotSupportedItemTypesValidator(IReadOnlyCollection<string> notSupportedItemTypeNames)
        {
            _notSupportedItemTypeNames = notSupportedItemTypeNames ??
                                         throw new ArgumentNullException(nameof(notSupportedItemTypeNames));
        }
        
        /// <summary>
        /// Matching is ordinal and case-insensitive, so "itemtype" matches "ItemType". Matches keep
        /// input order and repeats. The filter is deferred and only runs when the result
        /// constructor enumerates it.
        /// </summary>
        public NotSupportedItemTypesValidationResult Validate(IEnumerable<string> itemTypeNames)
        {
            var notSupportedItemTypes = itemTypeNames
                .Where(it => _notSupportedItemTypeNames.Contains(it, StringComparer.OrdinalIgnoreCase));

            return new NotSupportedItemTypesValidationResult(notSupportedItemTypes);
        }
    }
}
