using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using System;

namespace Aras.Client.Filters
{
    [AttributeUsage(AttributeTargets.Class)]
    internal sealed class PdfViewerExceptionHandlingFilter : Attribute, IExceptionFilter
    {
        /// <summary>
        /// Turns any exception into a JSON body carrying its message with status 500.
        /// </summary>
        public void OnException(ExceptionContext context)
        {
            context.Result = new JsonResult(new
            {
                Message = context.Exception.Message
            })
            {
                StatusCode = 500
            };

            // Marks the exception handled so it is not rethrown past this filter.
            context.ExceptionHandled = true;
        }
    }
}
