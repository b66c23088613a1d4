using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Aras.Vault.Server;

internal class VaultServerMiddleware
{
    private readonly ILogger<VaultServerMiddleware> _logger;

    // ReSharper disable once UnusedParameter.Local
    public VaultServerMiddleware(RequestDelegate next, ILogger<VaultServerMiddleware> logger)
    {
        _logger = logger;
    }

    public async Task InvokeAsync(HttpContext context)
    {
        try
        {
            // Reading the form here buffers it up front, so that VaultServerMain can still reach
            // the form data after the body has been consumed.
            if (context.Request.HasFormContentType)
            {
                // read the form to sustain HttpRequest recognize it as aspNetCoreHandled and prevent loading Raw Body into Form field in 2.x version.
                // in earlier version, the form populated using the body. if its content-type was "form", the body is consumed and never replayed, leading to the data loss.
                // Details how to make body replay possible for the vault: https://docs.microsoft.com/en-us/dotnet/api/microsoft.aspnetcore.http.httprequest.body?view=aspnetcore-2.2
                await context.Request.ReadFormAsync();
            }
                
        }
        catch (Exception e)
        {
            // A form that fails to parse is only logged, and the request is still handed to
            // VaultServerMain.
            _logger.LogError(e, "Exception on ReadFormAsync");
        }
        
        // This relies on VaultServerInitializationMiddleware having set the feature first; without
        // it, the call throws a NullReferenceException.
        VaultServer vaultServer = context.Features.Get<VaultServer>();
        await vaultServer.VaultServerMain();
    }
}
