/*
 * Wraps a converter type item and exposes its name, which is empty when missing.
 */
using System;
using Aras.ConversionFramework.Models.DAL;

namespace Aras.ConversionFramework.Models
{
    [Serializable]
    public class ConverterType : ItemContext
    {
        public string Name { get => Item.getProperty("name", string.Empty); set => Item.setProperty("name", value); }
    }
}
