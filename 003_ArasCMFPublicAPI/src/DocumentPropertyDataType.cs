/*
 * Data types a document property can hold; C# keywords are escaped with @.
 */
namespace Aras.CMF.PublicAPI
{
    internal enum DocumentPropertyDataType
    {
        boolean,
        date,
        integer,
        @float,
        @string,
        text,
        image
    }
}
