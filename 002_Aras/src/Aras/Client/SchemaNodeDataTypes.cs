/*
 * Bit flags for schema node kinds; each is a distinct power of two so kinds combine, for example
 * Text | String equals 12.
 */
using System;

namespace Aras.Client
{
    [Flags]
    internal enum SchemaNodeDataTypes
    {
        None = 0,
        SystemElement = 1,
        InteractiveElement = 2,
        Text = 4,
        String = 8,
        Block = 16,
        Mixed = 32,
        List = 64,
        ListItem = 128,
        Image = 256,
        Item = 512,
        Table = 1024,
        TableRow = 2048,
        TableCell = 4096,
        ItemProperty = 8192
    }
}
