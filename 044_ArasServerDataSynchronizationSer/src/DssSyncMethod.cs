/*
 * Base for the DSS sync actions. Main checks that no item carrying the subclass's action belongs
 * to an unsupported item type, and only then calls the subclass's ExecuteMethod. A failed check
 * writes a fault into the response document and throws, so ExecuteMethod is skipped.
 */
namespace Aras.Server.DataSynchronizationServices
{
    using Aras.Server.Core;
    using Aras.Server.Core.Abstractions.Internal;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;

    /// <summary>
    /// Represents DSS sync method, enclosing logic related to supported item type validation.
    /// </summary>
    internal abstract class DssSyncMethod : IInternalMethod
    {
        /// <summary>
        /// Decides which item type names are unsupported; subclasses either inject one or let their
        /// convenience constructor supply a default.
        /// </summary>
        private readonly INotSupportedItemTypesValidator _notSupportedItemTypesValidator;
        private readonly ICacheItemType _cacheItemType;

        /// <summary>
        /// Action name used to select which request items are validated.
        /// </summary>
        protected abstract string MethodName { get; }

        protected abstract void ExecuteMethod(XmlDocument inDom, XmlDocument outDom, object eventData);

        protected IErrorLookup ErrorLookup { get; }

        protected DssSyncMethod(
            IErrorLookup errorLookup,
            ICacheItemType cacheItemType,
            INotSupportedItemTypesValidator notSupportedItemTypesValidator)
        {
            ErrorLookup = errorLookup;
            _cacheItemType = cacheItemType;
            _notSupportedItemTypesValidator = notSupportedItemTypesValidator;
        }

        public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            // Validation runs first on the unmodified request.
            ValidateNotSupportedItemTypes(inDom, outDom);

            ExecuteMethod(inDom, outDom, eventData);
        }

        /// <summary>
        /// Validates the item types used with the specified method.
        /// </summary>
        private void ValidateNotSupportedItemTypes(XmlDocument inDom, XmlDocument outDom)
        {
            // Maps each item carrying MethodName to its cached item type name; items with other
            // actions are not checked.
            List<string> itemNames = XmlItem.GetItemsWithAction(inDom, MethodName)
                .Select((item) => _cacheItemType.GetItemType(item).Name)
                .ToList();

            NotSupportedItemTypesValidationResult validationResult = _notSupportedItemTypesValidator.Validate(itemNames);
            if (!validationResult.IsValid)
            {
                // Every rejected type appears in one message, joined with ", ", so two bad types A
                // and B read "A, B".
                string message = ErrorLookup.Lookup(
                    "DSS_NotSupportedItemType",
                    string.Join(", ", validationResult.NotSupportedItemTypes));
                Soap.SetErrorMessage(outDom, FaultCodes.Aras_GeneralServerFault, message);
                throw new InnovatorServerException(outDom);
            }
        }
    }
}
