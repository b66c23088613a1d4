using System;
using System.Security.Cryptography;
using System.Text;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.MethodEvaluation.Compilers.Abstractions;

namespace Aras.Server.MethodEvaluation
{
    /// <summary>
    /// The SOAP action CompileMethod: compiles the request's Method (its name, method_type and
    /// method_code, saved or not) for the event kind it compiles best for. The answer holds its
    /// warnings, one a line; a fault its errors.
    /// </summary>
    internal sealed class CompileMethodHandler : IActionHandler<CompileMethod>
    {
        private readonly IBestResultsServerMethodCompiler _compiler;
        private readonly IErrorLookup _errorLookup;

        public CompileMethodHandler(IBestResultsServerMethodCompiler compiler, IErrorLookup errorLookup)
        {
            _compiler = compiler;
            _errorLookup = errorLookup;
        }

        public void Invoke(CompileMethod action)
        {
            var item = action.InDom.GetNotNullRequestItem(_errorLookup);
            var code = item.GetItemProperty("method_code") ?? string.Empty;
            var summary = _compiler.GetBestCompilationResults(new CacheMethodInfo
            {
                Id = item.GetAttribute("id"),
                Name = item.GetItemProperty("name") ?? string.Empty,
                MethodType = item.GetItemProperty("method_type"),
                MethodCode = code,
                Version = "0",
                CheckSum = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(code))),
            });
            if (summary.Successful)
            {
                Soap.SetResult(action.OutDom, string.Join("\r\n", summary.Warnings));
            }
            else
            {
                action.OutDom.SetErrorMessage(FaultCodes.Aras_GeneralServerFault, string.Join("\r\n", summary.Errors));
            }
        }
    }
}
