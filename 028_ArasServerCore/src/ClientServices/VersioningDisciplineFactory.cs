using System.Xml;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Lifecycle.Abstractions.Internal;

namespace Aras.Server.Core
{
    /// <summary>The versioning of an item type: versionable or not (the discipline type names no other).</summary>
    internal class VersioningDisciplineFactory : IVersioningDisciplineFactory
    {
        public VersioningDiscipline Create(bool isVersionable, string versioningDisciplineType)
        {
            return new ItemTypeVersioningDiscipline(isVersionable);
        }

        /// <summary>
        /// A new item of a versionable type is a new version (new_version 1), of another type not;
        /// a promotion marks the items' version as no longer new, unless told to leave it.
        /// </summary>
        private sealed class ItemTypeVersioningDiscipline : VersioningDiscipline
        {
            private readonly bool _isVersionable;

            public ItemTypeVersioningDiscipline(bool isVersionable)
            {
                _isVersionable = isVersionable;
            }

            public override string GetSqlToSetVersionPropertiesOnPromote(LifeCycleStateInfo newLifeCycleState, SetItemStateInstructions instructions,
                InnovatorDatabase database, InnovatorDBCommandParameterCollection parameters)
            {
                if (!_isVersionable || instructions.LeaveNewVersionValueAsIs)
                {
                    return string.Empty;
                }

                return "new_version = " + parameters.AddConstantIfNeed(InnovatorDBCommandParameterCollection.ConstantParams.Zero);
            }

            public override int GetNewVersionValueForNewItem(XmlElement item, IGetItem getItem)
            {
                return _isVersionable ? 1 : 0;
            }
        }
    }
}
