/*
 * Declares a lookup that resolves a form's id from its name.
 */
namespace Aras.Server.Client
{
    internal interface ICacheForm
    {
        string GetFormIdByName(string name);
    }
}
