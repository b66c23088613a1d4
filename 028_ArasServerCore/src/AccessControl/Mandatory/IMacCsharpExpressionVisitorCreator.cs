/*
 * Creates a Mac C# expression visitor bound to one item type.
 */
namespace Aras.Server.Core.AccessControl.Mandatory
{
    internal interface IMacCsharpExpressionVisitorCreator
    {
        MacCsharpExpressionVisitor Create(ItemTypeInfo itemTypeInfo);
    }
}
