/*
 * Turns an identity-list string into a fixed-length hex ID. The request is validated, its text is
 * encoded as UTF-8 and hashed, and the hash bytes are written as uppercase hex without separators.
 */
using System;
using System.Text;
using Aras.Cryptography;
using Aras.Server.Core;

namespace Aras.Server.Core.Application.IdentityList.Id.Generate
{
    internal class Query : IQuery<Request, Response>
    {
        private readonly IHashAlgorithm _algorithm;
        private readonly Validate _validate;

        public Query(Validate validate)
        {
            _validate = validate ?? throw new ArgumentNullException(nameof(validate));
            // The hash algorithm is built here rather than injected, so every Query instance owns
            // its own algorithm object.
            IHashAlgorithmProvider hashAlgorithmProvider = new HashAlgorithmProvider();
            _algorithm = hashAlgorithmProvider.CreateCityHash128Algorithm();
        }

        public virtual Response Ask(Request request)
        {
            _validate.Ask(request);
            return new Response(GenerateId(request.IdentityList));
        }

        private string GenerateId(string identityList)
        {
            var bytesToHash = Encoding.UTF8.GetBytes(identityList);
            var hash = _algorithm.ComputeHash(bytesToHash);
            // BitConverter yields "0A-FF" for the bytes 0x0A, 0xFF; removing the dashes gives
            // "0AFF", two characters per byte.
            return BitConverter.ToString(hash).Replace("-", string.Empty);
        }
    }

    internal class Request
    {
        public string IdentityList { get; }

        public Request(string identityList)
        {
            IdentityList = identityList;
        }
    }
}
