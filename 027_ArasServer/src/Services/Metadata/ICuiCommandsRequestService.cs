using Aras.Core;
using Aras.Server.Consts;
using Aras.Server.Core;
using System.Xml;
using Aras.Server.Consts.Metadata;

namespace Aras.Server.Services.Metadata
{
    /// <summary>
    /// Returns client UI commands as an XML document.
    /// </summary>
    internal interface ICuiCommandsRequestService
    {
        XmlDocument GetCuiCommands();
    }
}
