using System;

namespace Aras.Server.ConfigurableWebServices.Exceptions;

/// <summary>
/// The server refused a change because the item's unique properties would repeat another item's.
/// </summary>
public class PropertiesAreNotUniqueException : Exception
{
    public PropertiesAreNotUniqueException(string message)
        : base(message)
    {
    }
}
