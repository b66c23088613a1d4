/*
 * Wraps a Method item so its name can be read and set through the item's "name" property.
 */
using Aras.Server.Core;
namespace Aras.CMF.PublicAPI
{
    /// <summary>Method code and procedures.</summary>
    internal class Method : ItemContext
    {
        /// <summary>Constructor.</summary>
        public Method() : base("Method")
        {
        }

        /// <summary>Gets procudure name.</summary>
        public string Name
        {
            // Returns an empty string when the item has no name.
            get { return Item.getProperty("name", string.Empty); }
            set { Item.setProperty("name", value); }
        }
    }
}
