using System;

namespace Aras.TDF.Base
{
    /// <summary>
    /// Kinds of document nodes, taken from the schema types that their elements derive from. Bit
    /// flags, so that an element of a derived kind can carry more than one.
    /// </summary>
    [Flags]
    public enum SchemaNodeDataTypes
    {
        Undefined = 0,
        block = 1,
        textElement = 2,
        stringElement = 4,
        listElement = 8,
        listItemElement = 16,
        imageElement = 32,
        itemElement = 64,
        itemPropertyElement = 128,
        tableElement = 256,
        tableRowElement = 512,
        tableCellElement = 1024,
        textNode = 2048
    }
}
