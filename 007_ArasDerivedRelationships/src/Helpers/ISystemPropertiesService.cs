/*
 * Helpers that strip system properties or the implementation query from an item, and reformat XML
 * text.
 */
using Aras.IOM;

namespace Aras.DerivedRelationships.Helpers
{
    internal interface ISystemPropertiesService
    {
        void CleanupSystemProperties(Item item);
        void CleanupImplementationQuery(Item item);
        string GetPrettyXmlString(string xml);
    }
}
