/*
 * Bare item of a given type with its id set, used to lock task dependencies.
 */
using Aras.ConversionFramework.Models.DAL;
using Aras.IOM;

namespace Aras.ConversionFramework.Models
{
    class Dependency : ItemContext
    {
        internal Dependency(Item type, string id)
        {
            Item = type;
            Item.setID(id);
        }
    }
}
