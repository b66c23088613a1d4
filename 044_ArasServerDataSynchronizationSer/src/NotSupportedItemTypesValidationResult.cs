/*
 * Outcome of checking item type names: IsValid is true exactly when the list of unsupported names
 * is empty.
 */
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.DataSynchronizationServices
{
    internal class NotSupportedItemTypesValidationResult
    {
        public bool IsValid { get; }
        public IReadOnlyCollection<string> NotSupportedItemTypes { get; }

        public NotSupportedItemTypesValidationResult()
        {
            IsValid = true;
            NotSupportedItemTypes = new List<string>();
        }

        /// <summary>
        /// Copies the names into a list, so later changes to the source don't alter the result; a
        /// null argument throws from Any.
        /// </summary>
        public NotSupportedItemTypesValidationResult(IEnumerable<string> notSupportedItemTypes)
        {
            IsValid = !notSupportedItemTypes.Any();
            NotSupportedItemTypes = notSupportedItemTypes.ToList();
        }
    }
}
