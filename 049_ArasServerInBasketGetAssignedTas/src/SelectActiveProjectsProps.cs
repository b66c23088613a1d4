/*
 * Declares a parameterless action whose handler returns string-keyed arrays.
 */
namespace Aras.Server.InBasket.GetAssignedTasksInternal;

using Aras.Mediator;
using System;
using System.Collections.Generic;

internal sealed record SelectActiveProjectsProps : IAction<Dictionary<string, Array>>;
