/*
 * Pairs a method name with the ids of the properties it reads; DocElementProperty keeps a
 * collection of these.
 */
using System.Collections.ObjectModel;

namespace Aras.Cmf.Publishing.Core
{
    public class ComputedProperty
    {
        public ComputedProperty(Collection<string> relatedProperties)
        {
            this.relatedProperties = relatedProperties;
        }

        public string method { get; set; }

        public Collection<string> relatedProperties { get; }
    }
}
