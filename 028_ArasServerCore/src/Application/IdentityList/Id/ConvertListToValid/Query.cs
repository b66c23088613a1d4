/*
 * Validates a comma-separated id list, then removes every single quote, so quoted ids come back as
 * a bare comma-separated list.
 */
using System;

namespace Aras.Server.Core.Application.IdentityList.Id.ConvertListToValid
{
    internal class Query : IQuery<Request, Response>
    {
        private readonly Validate _validate;

        public Query(Validate validate)
        {
            _validate = validate;
        }

        public virtual Response Ask(Request request)
        {
            _validate.Ask(request);

            return new Response(Convert(request.IdentityList));
        }

        private static string Convert(string identityList)
        {
            return identityList.Replace("'", string.Empty);
        }
    }
}
