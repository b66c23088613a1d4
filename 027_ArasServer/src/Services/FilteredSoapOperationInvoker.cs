/*
 * Runs a SOAP service operation through the MVC filter attributes declared on the service's class,
 * outside any controller. InvokeAsync builds one placeholder ActionContext over the current
 * HttpContext and shares it with every stage. Authorization filters run first, then resource
 * filters nest around action filters, which nest around the SoapCore default invoker. Exceptions
 * go through the exception filter attributes, except snapshot isolation problems, which are
 * recorded in HttpContext.Items and rethrown. Only attributes on the instance's type are read, not
 * those on the invoked method.
 */
using Aras.Server.Core.Exceptions.SnapshotExceptions;
using Aras.Server.Utils;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Routing;
using SoapCore.Extensibility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Aras.Server.Services;

internal class FilteredSoapOperationInvoker : IOperationInvoker
{
    private readonly IOperationInvoker _invoker;
    private readonly IHttpContextAccessor _httpContextAccessor;

    public FilteredSoapOperationInvoker(IHttpContextAccessor httpContextAccessor)
    {
        // Actual invocation is left to SoapCore's default invoker; this class only adds the filter
        // stages around it.
        _invoker = new SoapCore.DefaultOperationInvoker();
        _httpContextAccessor = httpContextAccessor;
    }

    public async Task<object> InvokeAsync(MethodInfo methodInfo, object instance, object[] inputs)
    {
        var fakeContext = new ActionContext(_httpContextAccessor.HttpContext, new RouteData(), new ActionDescriptor());
        var customAttributes = Attribute.GetCustomAttributes(instance.GetType());

        try
        {
            return await ExecuteWithFilters(methodInfo, instance, inputs, fakeContext, customAttributes);
        }
        catch (Exception ex) when (ex.IsSnapshotIsolationLevelProblem())
        {
            // The flattened exception messages are left under this key for later request handling
            // to read, and the exception still propagates unchanged.
            _httpContextAccessor.HttpContext.Items.Add(@"RestartTransactionFromWebService", ExceptionHelper.FlattenMessages(ex));
            throw;
        }
        catch (Exception ex)
        {
            // If an exception filter marks the exception handled, the operation returns null and
            // whatever response the filter wrote stands; otherwise the original exception is
            // rethrown.
            var (handled, result) = await HandleException(fakeContext, ex, customAttributes);
            if (handled)
            {
                return result;
            }

            throw;
        }
    }

    private async Task<object> ExecuteWithFilters(MethodInfo methodInfo, object instance, object[] inputs,
        ActionContext fakeContext, Attribute[] customAttributes)
    {
        // The flag is true when an authorization filter short-circuited; its result is already
        // written to the response and the operation is not invoked.
        var (authorized, authResult) = await Authorize(fakeContext, customAttributes);
        if (authorized)
        {
            return authResult;
        }

        var resourceFilters = customAttributes
            .OfType<IAsyncResourceFilter>()
            .ToList();

        var resultContext = await ExecuteWithResourceAttributes(methodInfo, instance, inputs, fakeContext,
            customAttributes, resourceFilters, 0);

        // Only an ObjectResult carries a value back to SOAP; any other result type, or a null
        // context from a filter that never continued, yields null.
        return (resultContext?.Result as ObjectResult)?.Value;
    }

    /// <summary>
    /// Recursive step: index picks the resource filter to run, and its continuation recurses with
    /// index + 1. With filters A and B, A wraps the call for B, whose continuation runs the action
    /// filter chain once index reaches 2.
    /// </summary>
    private async Task<ResourceExecutedContext> ExecuteWithResourceAttributes(MethodInfo methodInfo, object instance,
        object[] inputs, ActionContext context, Attribute[] customAttributes, List<IAsyncResourceFilter> resourceFilters,
        int index)
    {
        ResourceExecutingContext executingContext = null;

        ResourceExecutedContext resultContext = null;
        if (index >= resourceFilters.Count)
        {
            resultContext = new ResourceExecutedContext(context, new List<IFilterMetadata>())
            {
                Result = (await ExecuteWithActionAttributes(methodInfo, instance, inputs, context,
                    customAttributes.OfType<ActionFilterAttribute>().ToList(), 0)).Result
            };
        }
        else
        {
            var filter = resourceFilters[index];
            index += 1;
            executingContext = new ResourceExecutingContext(context, new List<IFilterMetadata>(), new List<IValueProviderFactory>());

            await filter.OnResourceExecutionAsync(executingContext, async () =>
            {
                // A filter that set Result before invoking next has short-circuited, so the inner
                // chain is skipped.
                if (executingContext.Result != null)
                {
                    return null;
                }

                resultContext = await ExecuteWithResourceAttributes(methodInfo, instance, inputs, context,
                    customAttributes, resourceFilters, index);

                return resultContext;
            });

            // A short-circuit Result replaces whatever the inner chain produced; a filter that
            // neither continues nor sets Result leaves resultContext null.
            if (executingContext.Result != null)
            {
                resultContext = new ResourceExecutedContext(context, executingContext.Filters)
                {
                    Result = executingContext.Result
                };
            }
        }

        return resultContext;
    }

    /// <summary>
    /// Same recursion as the resource chain, with the SOAP operation itself at the innermost level
    /// once index passes the last action filter.
    /// </summary>
    private async Task<ActionExecutedContext> ExecuteWithActionAttributes(MethodInfo methodInfo, object instance,
        object[] inputs, ActionContext context, List<ActionFilterAttribute> actionFilters, int index)
    {
        ActionExecutingContext executingContext = null;
        ActionExecutedContext resultContext = null;

        if (index >= actionFilters.Count)
        {
            var result = await ExecuteSoapOperation(methodInfo, instance, inputs);
            resultContext = new ActionExecutedContext(context, new List<IFilterMetadata>(), default!)
            {
                Result = new ObjectResult(result)
            };
        }
        else
        {
            var filter = actionFilters[index];
            index += 1;
            executingContext = new ActionExecutingContext(context, new List<IFilterMetadata>(),
                new Dictionary<string, object>(), default!);
            await filter.OnActionExecutionAsync(executingContext, async () =>
            {
                if (executingContext.Result != null)
                {
                    return null;
                }

                resultContext = await ExecuteWithActionAttributes(methodInfo, instance, inputs, context,
                    actionFilters, index);

                return resultContext;
            });

            if (executingContext.Result != null)
            {
                resultContext = new ActionExecutedContext(context, executingContext.Filters,
                    executingContext.Controller)
                {
                    Result = executingContext.Result
                };
            }
        }

        return resultContext;
    }

    private async Task<object> ExecuteSoapOperation(MethodInfo methodInfo, object instance, object[] inputs)
    {
        try
        {
            return await (Task<object>)_invoker.InvokeAsync(methodInfo, instance, inputs);
        }
        catch (TargetInvocationException ex)
        {
            // Reflection wraps exceptions thrown by the operation; the inner one is rethrown so
            // the snapshot check and the exception filters see the real type.
            if (ex.InnerException != null)
            {
                throw ex.InnerException;
            }

            throw;
        }
    }

    /// <summary>
    /// Filters run in the order reflection returned them, and the first one that sets Result stops
    /// the loop; that result is executed against the placeholder context, writing straight to the
    /// HTTP response.
    /// </summary>
    private static async Task<(bool, object)> Authorize(ActionContext fakeContext, Attribute[] customAttributes)
    {
        var authFilters = customAttributes.OfType<IAuthorizationFilter>();
        foreach (var authFilter in authFilters)
        {
            var authContext = new AuthorizationFilterContext(fakeContext, new List<IFilterMetadata>());
            authFilter.OnAuthorization(authContext);
            if (authContext.Result != null)
            {
                await authContext.Result.ExecuteResultAsync(fakeContext);
                return (true, null);
            }
        }

        return (false, null);
    }

    private static async Task<(bool, object)> HandleException(ActionContext fakeContext, Exception exception,
        Attribute[] customAttributes)
    {
        var context = new ExceptionContext(fakeContext, new List<IFilterMetadata>())
        {
            Exception = exception
        };

        // Filters run by ascending Order, and once any of them sets ExceptionHandled the rest are
        // skipped.
        var exceptionFilterAttributes = customAttributes.OfType<ExceptionFilterAttribute>().OrderBy(x => x.Order);
        foreach (var exceptionFilterAttribute in exceptionFilterAttributes)
        {
            if (context.ExceptionHandled)
            {
                continue;
            }

            await exceptionFilterAttribute.OnExceptionAsync(context);
        }

        if (context.Result != null)
        {
            // A result set by a filter is written to the response even when the exception stays
            // unhandled and is rethrown.
            await context.Result.ExecuteResultAsync(fakeContext);
        }

        return (context.ExceptionHandled, null);
    }
}
