/*
 * A resource filter that wraps the rest of the request pipeline in a database session. Before
 * calling next, it initializes the database for the innovator context and then sets up the
 * session's i18n context. Connections are closed in every case once the pipeline has finished.
 * Unless AllowExceptions is set, any exception is turned into a SOAP fault returned as text/xml.
 */
namespace Aras.Server.Filters;

using Aras.Server.Core;
using Aras.Server.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Threading.Tasks;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
internal sealed class DatabaseResourceFilterAttribute : Attribute, IAsyncResourceFilter
{
    /// <summary>
    /// When true, the catch filter does not match, so exceptions pass on to the caller. Connections
    /// are still closed.
    /// </summary>
    public bool AllowExceptions { get; set; }

    public async Task OnResourceExecutionAsync(ResourceExecutingContext context, ResourceExecutionDelegate next)
    {
        var database = context.HttpContext.RequestServices.GetRequiredService<IDatabase>();

        var innovatorContext = context.HttpContext.RequestServices.GetRequiredService<IInnovatorContext>();

        try
        {
            // The database must be initialized before the i18n initializer and the rest of the
            // pipeline run. A failure here is handled by the same catch as a failure in the
            // action.
            database.InitDataBase(innovatorContext);

            var i18nContextInitializer = context.HttpContext.RequestServices.GetRequiredService<ISessionI18nContextInitializer>();
            i18nContextInitializer.Initialize();

            await next();
        }
        catch (Exception exception) when (AllowExceptions == false)
        {
            // The SOAP fault becomes the response in place of whatever the pipeline produced.
            var exceptionTransformer = context.HttpContext.RequestServices.GetRequiredService<IExceptionTransformService>();

            context.Result = new ObjectResult(exceptionTransformer
                .TransformExceptionToSoapFaultResponse(exception))
            {
                ContentTypes = new MediaTypeCollection { "text/xml" }
            };

            return;
        }
        finally
        {
            // Runs whether the request succeeded, failed into a SOAP fault, or let an exception
            // propagate.
            database.CloseDBConnections();
        }
    }
}
