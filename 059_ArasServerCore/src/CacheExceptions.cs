/*
 * Two server exceptions whose messages always come from the error lookup. Their private
 * constructors leave Create as the only way to build them, so the localized text is always used.
 * The first also carries the details of the failing item.
 */
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core
{
    /// <summary>An AML item names its type neither by "type" nor by "typeId".</summary>
    internal class NeitherTypeNorTypeIdIsSpecifiedException : InnovatorServerException
    {
        private NeitherTypeNorTypeIdIsSpecifiedException(string message, FailedItemDetails details) : base(message)
        {
            Details = details;
        }

        public FailedItemDetails Details { get; }

        /// <summary>
        /// The message key takes no arguments; the details travel on the Details property.
        /// </summary>
        public static NeitherTypeNorTypeIdIsSpecifiedException Create(IErrorLookup errorLookup, FailedItemDetails details) =>
            new NeitherTypeNorTypeIdIsSpecifiedException(errorLookup.Lookup("NeitherTypeNorTypeIdIsSpecified"), details);
    }

    /// <summary>No relationship type matches the criteria.</summary>
    internal class RelationshipTypeNotFoundException : InnovatorServerException
    {
        private RelationshipTypeNotFoundException(string message) : base(message)
        {
        }

        /// <summary>
        /// The criteria and its value are passed into the message as two formatting arguments.
        /// </summary>
        public static RelationshipTypeNotFoundException Create(IErrorLookup errorLookup, string criteria, string criteriaValue) =>
            new RelationshipTypeNotFoundException(errorLookup.Lookup("RelationshipTypeNotFound", criteria, criteriaValue));
    }
}
