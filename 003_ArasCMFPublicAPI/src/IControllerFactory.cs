/*
 * Maps an action name string to the controller that handles it.
 */
namespace Aras.CMF.PublicAPI
{
    public interface IControllerFactory
    {
        IActionController GetController(string action);
    }
}
