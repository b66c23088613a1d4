/*
 * Maps an action name to a newly built controller for one request, and hands each controller the
 * shared services it needs. The factory keeps the Innovator context, exception module, GUID
 * module, content type cache and item type cache. A fresh controller is created on every call, so
 * controllers share these services but no state of their own.
 */
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.CMF.PublicAPI
{
    internal class ControllerFactory : IControllerFactory
    {
        private readonly IGuidModule _guidModule;
        private readonly IContentTypeCache _cache;
        private readonly ICacheItemType _cacheItemType;
        private readonly IExceptionModule _exceptionModule;
        private readonly IInnovatorContext _innovatorContext;
        
        internal ControllerFactory(IInnovatorContext innovatorContext, IExceptionModule exceptionModule, IGuidModule guidModule, IContentTypeCache cache, ICacheItemType cacheItemType)
        {
            _innovatorContext = innovatorContext;
            _exceptionModule = exceptionModule;
            _guidModule = guidModule;
            _cache = cache;
            _cacheItemType = cacheItemType;
        }

        /// <summary>
        /// Returns null both when the action is null or empty and when the name matches no case
        /// below.
        /// </summary>
        public IActionController GetController(string action)
        {
            if (!string.IsNullOrEmpty(action))
            {
                IActionController result = null;
                // Upper-casing with the invariant culture makes the match case-insensitive; for
                // example, "cmf_getElement" selects GetElementController.
                switch (action.ToUpperInvariant())
                {
                    case "CMF_ADDELEMENT":
                        // Only the add controller is given the GUID module.
                        result = new AddElementController(_innovatorContext, _guidModule, _exceptionModule, _cache, _cacheItemType);
                        break;
                    case "CMF_GETELEMENT":
                        result = new GetElementController(_innovatorContext, _exceptionModule, _cache, _cacheItemType);
                        break;
                    case "CMF_GETDOCUMENT":
                        result = new GetDocumentController(_innovatorContext, _exceptionModule, _cache);
                        break;
                    case "CMF_UPDATEELEMENT":
                        result = new UpdateElementController(_innovatorContext, _exceptionModule, _cache, _cacheItemType);
                        break;
                    case "CMF_DELETEELEMENT":
                        result = new DeleteElementController(_innovatorContext, _exceptionModule, _cache);
                        break;
                }
                return result;
            }

            return null;
        }
    }
}
