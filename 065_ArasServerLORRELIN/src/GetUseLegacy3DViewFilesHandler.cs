using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.LORRELIN
{
    internal sealed class GetUseLegacy3DViewFilesHandler : IActionHandler<GetUseLegacy3DViewFiles, bool>
    {
        private readonly ICachePreference _cachePreference;
        private readonly IErrorLookup _errorLookup;

        public GetUseLegacy3DViewFilesHandler(ICachePreference cachePreference, IErrorLookup errorLookup)
        {
            _cachePreference = cachePreference;
            _errorLookup = errorLookup;
        }

        /// <summary>
        /// Reads the World identity's LORRELIN preference; a missing preference is an error rather than
        /// a default of false, so a misconfigured server fails loudly.
        /// </summary>
        public bool Invoke(GetUseLegacy3DViewFiles action)
        {
            var setting = _cachePreference.GetLorrelinPreferenceByIdentity(SysIdentities.World);
            if (setting is null)
            {
                throw ItemNotFoundException.Create(_errorLookup, new FailedItemDetails("LORRELIN_Preferences", CriteriaType.Id, null));
            }
            return setting.UseLegacy3dViewFiles;
        }
    }
}
