/*
 * Returns the CUI commands as one XML document, taking no parameters.
 */
using Aras.Server.Core;
using System.Xml;

namespace Aras.Server.Services.Metadata
{
    internal interface ICuiCommandsRequestService
    {
        XmlDocument GetCuiCommands();
    }
}
