/*
 * Declares writing an EDM model out as a single string.
 */
using Microsoft.OData.Edm;
using Microsoft.OData.Edm.Csdl;
using Microsoft.OData.Edm.Validation;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace Aras.Server.ConfigurableWebServices;

internal interface IEdmModelSerializer
{
    string Serialize(IEdmModel edmModel);
}
