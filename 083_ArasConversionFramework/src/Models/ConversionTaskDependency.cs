/*
 * Relationship row on a conversion task naming one item by type and id; Execute locks these items
 * when a handler asks for locked dependencies.
 */
using Aras.ConversionFramework.Models.DAL;

namespace Aras.ConversionFramework.Models
{
    class ConversionTaskDependency : RelationshipItemContext<ConversionTask, NoRelated>
    {
        internal string DependencyType { get => Item.getProperty("dependency_type", string.Empty); set => Item.setProperty("dependency_type", value); }

        internal string DependencyID { get => Item.getProperty("dependency_id", string.Empty); set => Item.setProperty("dependency_id", value); }
    }
}
