/*
 * Relationship row on a conversion task for one produced file and its kind; OnConvertCompleted
 * adds one per file with spaced sort orders.
 */
using Aras.ConversionFramework.Models.DAL;

namespace Aras.ConversionFramework.Models
{
    class ConversionTaskResult : RelationshipItemContext<ConversionTask, NoRelated>
    {
        internal string FileID { get => Item.getProperty("file_id", string.Empty); set => Item.setProperty("file_id", value); }

        internal string Kind { get => Item.getProperty("kind", string.Empty); set => Item.setProperty("kind", value); }
    }
}
