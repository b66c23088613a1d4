/*
 * Creates items, by type and action or bare, and applies raw AML.
 */
using Aras.IOM;

namespace Aras.CMF.PublicAPI
{
    internal interface IInnovatorContext
    {
        Item newItem(string itemTypeName, string action);
        Item newItem();
        Item newItem(string elementType);
        Item applyAML(string amlString);
    }
}
