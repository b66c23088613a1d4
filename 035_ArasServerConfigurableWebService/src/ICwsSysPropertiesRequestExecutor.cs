/*
 * Declares the step that applies "Dss" to an AML request when needed. It returns true or false and
 * hands back an AML response through the out parameter, which C# requires it to assign on every
 * return.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.ConfigurableWebServices.Diagnostics;
using Aras.Server.ConfigurableWebServices.Extensions;
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;
using Aras.Server.OData;
using Microsoft.Extensions.Logging;

namespace Aras.Server.ConfigurableWebServices;

internal interface ICwsSysPropertiesRequestExecutor
{
    bool ApplyDssIfNeeded(XmlDocument amlRequest, CwsProcessingContext processingContext, out XmlDocument amlResponse);
}
