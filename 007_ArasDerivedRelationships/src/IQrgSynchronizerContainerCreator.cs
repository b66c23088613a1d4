/*
 * Builds a QrgSynchronizerContainer. Every parameter is optional, with defaults of no family id,
 * PersistenceKind.None, no departure ids and no auto-remediation.
 */
using System.Collections.Generic;
using Aras.DerivedRelationships.Api;

namespace Aras.DerivedRelationships
{
    internal interface IQrgSynchronizerContainerCreator
    {
        QrgSynchronizerContainer CreateQrgSynchronizerContainer(string relationshipFamilyId
            = null,
            PersistenceKind persistenceKind
                = PersistenceKind.None,
            List<string> departureIds
                = null,
            bool isAutoRemediation = false);
    }
}
