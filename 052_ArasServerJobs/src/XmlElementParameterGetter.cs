using System.Xml;
using Aras.Server.Core;

namespace Aras.Server.Jobs
{
    /// <summary> Common XML element parameter getter. </summary>
    internal static class XmlElementParameterGetter
    {
        /// <summary> Returns XML element parameter value or throws exception if parameter is null. </summary>
        /// <param name="jobXmlItem"> Information about Job Item in XML suitable for IOM. </param>
        /// <param name="parameterName"> The name of parameter from XML. </param>
        public static string GetRequiredItemParameter(XmlElement jobXmlItem, string parameterName)
        {
            // A missing property gives null and is rejected below; an empty string is not null and
            // is returned as is.
            string? parameter = jobXmlItem.GetItemProperty(parameterName);
            // The parameter name is passed as the argument name, so the exception names the XML
            // property that is missing.
            ArgumentNullException.ThrowIfNull(parameter, parameterName);
            return parameter;
        }
    }
}
