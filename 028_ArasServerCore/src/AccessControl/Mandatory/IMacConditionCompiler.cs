/*
 * Compiles a Mac condition for an item type into a visitor result.
 */
namespace Aras.Server.Core.AccessControl.Mandatory
{
    internal interface IMacConditionCompiler
    {
        GetItemVisitorResult Compile(MacCondition condition, ItemTypeInfo itemTypeInfo);
    }
}
