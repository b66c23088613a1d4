/*
 * Checks that an id list, once its single quotes are stripped, is one or more 32-character ids
 * joined by single commas. HasInvalidLength tests the overall length and HasInvalidCommasLocations
 * tests where commas sit; if either fails, Ask throws.
 */
using System;
using System.Linq;

namespace Aras.Server.Core.Application.IdentityList.Id.ConvertListToValid
{
    internal class Validate : IQuery<Request, bool>
    {
        // +1 for ','
        private const int IdStepWithComma = 32 + 1;
        
        public bool Ask(Request request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if (string.IsNullOrEmpty(request.IdentityList))
            {
                throw new ArgumentException($"Value cannot be null or empty: {nameof(request.IdentityList)}");
            }

            if (HasInvalidIds(request.IdentityList))
            {
                throw new ArgumentException($"Value has invalid ids: {nameof(request.IdentityList)}");
            }

            return true;
        }

        private static bool HasInvalidIds(string identityList)
        {
            var convertedIdentityList = identityList.Replace("'", string.Empty);

            return HasInvalidLength(convertedIdentityList, IdStepWithComma) ||
                   HasInvalidCommasLocations(convertedIdentityList, IdStepWithComma);
        }

        private static bool HasInvalidLength(string convertedIdentityList, int idStepWithComma)
        {
            // Valid lengths are 32, 65, 98 and so on: one id gives 32 + 1 = 33, and two give 65 +
            // 1 = 66, both multiples of 33.
            return (convertedIdentityList.Length + 1) % idStepWithComma != 0;
        }

        private static bool HasInvalidCommasLocations(string convertedIdentityList, int idStepWithComma)
        {
            // A character fails when it is a comma off a boundary, or a non-comma on one. For two
            // ids the only comma must sit at index 32, where (32 + 1) % 33 == 0.
            return convertedIdentityList.Where((x, index) => (x == ',') ^ (index + 1) % idStepWithComma == 0).Any();
        }
    }
}
