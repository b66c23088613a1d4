using System;
using System.Collections.Generic;

namespace Aras.Server.Core.AccessControl.Mandatory.Queries
{
    /// <summary>
    /// The current user's property names to read, with the types their values must have.
    /// </summary>
    internal class MacCurrentUserPropertiesQueryContext
    {
        public IReadOnlyDictionary<string, Type> CurrentUserProperties { get; }

        public MacCurrentUserPropertiesQueryContext(IReadOnlyDictionary<string, Type> currentUserProperties)
        {
            CurrentUserProperties = currentUserProperties;
        }
    }
}
