/*
 * Two response formats a caller can choose between: XML or JSON.
 */
using Aras.Server.Core.Configurator;

namespace Aras.Server.Configurator
{
    internal enum ResponseFormat
    {
        XML,
        JSON
    }
}
