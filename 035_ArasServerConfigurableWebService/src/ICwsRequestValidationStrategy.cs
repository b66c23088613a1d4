/*
 * Declares one way of validating a request. Validate takes no arguments, so a strategy must
 * already hold whatever it checks.
 */
using System.Collections.Generic;
using System.Linq;
using Aras.Server.ConfigurableWebServices.Exceptions;
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;
using Aras.Server.Core;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.OData.Edm;

namespace Aras.Server.ConfigurableWebServices;

internal interface ICwsRequestValidationStrategy
{
    void Validate();
}
