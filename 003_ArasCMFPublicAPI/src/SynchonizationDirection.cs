/*
 * Direction of synchronization: from the item, from the document, or both ways.
 */
namespace Aras.CMF.PublicAPI
{
    internal enum SynchonizationDirection
    {
        FromItem,
        FromDocument,
        TwoWay
    }
}
