/*
 * Selects whether generated code refers to the current item or the current user.
 */
namespace Aras.Server.Core.AccessControl.Mandatory
{
    internal enum CurrentEntityType
    {
        CurrentItem = 0,
        CurrentUser = 1
    }
}
