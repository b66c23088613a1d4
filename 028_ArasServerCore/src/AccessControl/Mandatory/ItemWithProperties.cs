/*
 * Bundles an item's regular property values, its xClass classification flags, its xProperty
 * definition flags, its xProperty values and an optional set of identity ids into one object. Each
 * property has only a getter and is set once, by the constructor.
 */
using System.Collections.Generic;

namespace Aras.Server.Core.AccessControl.Mandatory
{
    internal class ItemWithProperties
    {
        public IReadOnlyDictionary<string, object> ItemProperties { get; }
        public IReadOnlyDictionary<string, bool> ItemXClassClassifications { get; }
        public IReadOnlyDictionary<string, bool> ItemXPropertyDefinitions { get; }
        public IReadOnlyDictionary<string, object> ItemXProperties { get; }
        /// <summary>
        /// This is null when the constructor's last argument is omitted, so readers must check it
        /// before use.
        /// </summary>
        public ISet<string> UserVisibilityIdentityIds { get; }

        /// <summary>
        /// Stores each reference as given, with no copying and no null checks on any argument.
        /// </summary>
        public ItemWithProperties(
            IReadOnlyDictionary<string, object> props,
            IReadOnlyDictionary<string, bool> xClassClassifications,
            IReadOnlyDictionary<string, bool> xPropertyDefinitions,
            IReadOnlyDictionary<string, object> xProperties,
            ISet<string> userVisibilityIdentityIds = null)
        {
            ItemProperties = props;
            ItemXClassClassifications = xClassClassifications;
            ItemXPropertyDefinitions = xPropertyDefinitions;
            ItemXProperties = xProperties;
            UserVisibilityIdentityIds = userVisibilityIdentityIds;
        }
    }
}
