/*
 * Handles one item and returns the item that results from it.
 */
namespace Aras.CMF.PublicAPI
{
    public interface IActionController
    {
        Aras.IOM.Item ProcessAction(Aras.IOM.Item item);
    }
}
