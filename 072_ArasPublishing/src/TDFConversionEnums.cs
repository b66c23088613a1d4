/*
 * Declares two enums for allocating resources and linked documents, each ending in an Unknown
 * member.
 */
namespace Aras.Publishing
{
    public enum ResourceAllocationType
    {
        Standalone,
        FromSource,
        Unknown
    }

    public enum LinkedDocumentAllocationType
    {
        Separate,
        Join,
        Skip,
        Unknown
    }
}
