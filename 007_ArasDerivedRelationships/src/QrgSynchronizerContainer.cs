/*
 * Holds a synchronizer together with the data saver built alongside it, so both can be handed out
 * as one object. Both references are read-only after construction.
 */
using Aras.DerivedRelationships.Persistence;
using Aras.DerivedRelationships.Synchronization;

namespace Aras.DerivedRelationships
{
    internal class QrgSynchronizerContainer
    {
        public QrgSynchronizerContainer(IQrgSynchronizer qrgSynchronizer, IQrgDataSaver qrgDataSaver)
        {
            QrgSynchronizer = qrgSynchronizer;
            QrgDataSaver = qrgDataSaver;
        }

        internal IQrgSynchronizer QrgSynchronizer { get; }

        internal IQrgDataSaver QrgDataSaver { get; }
    }
}
