/*
 * Wraps an IOM Innovator so that item creation runs through one place. The typed newItem overloads
 * strip any isNew and isTemp attributes from the created item, while the parameterless newItem and
 * applyAML pass straight through.
 */
namespace Aras.CMF.PublicAPI
{
    internal class InnovatorWrapper : IInnovatorContext
    {
        private readonly Aras.IOM.Innovator _innovator;

        public InnovatorWrapper(Aras.IOM.Innovator innovator)
        {
            _innovator = innovator;
        }

        public IOM.Item newItem()
        {
            return _innovator.newItem();
        }

        public IOM.Item newItem(string itemTypeName, string action)
        {
            var result = _innovator.newItem(itemTypeName, action);
            // GetElementController builds its get requests through this overload, so those
            // requests carry neither attribute.
            RemoveUnnecessaryAttributes(result);
            return result;
        }

        private static void RemoveUnnecessaryAttributes(Aras.IOM.Item sourceItem)
        {
            sourceItem.removeAttribute("isNew");
            sourceItem.removeAttribute("isTemp");
        }

        public IOM.Item newItem(string elementType)
        {
            var result = _innovator.newItem(elementType);
            RemoveUnnecessaryAttributes(result);
            return result;
        }

        public IOM.Item applyAML(string amlString)
        {
            return _innovator.applyAML(amlString);
        }
    }
}
