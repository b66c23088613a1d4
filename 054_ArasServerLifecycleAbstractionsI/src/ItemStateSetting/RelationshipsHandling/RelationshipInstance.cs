/*
 * Holds one relationship row's id and related_id, both read once from the data set when
 * constructed.
 */
using Aras.Server.Core.Abstractions.Internal;
using System;

namespace Aras.Server.Lifecycle.Abstractions.Internal.ItemStateSetting.RelationshipsHandling;

public class RelationshipInstance
{
    public RelationshipInstance(IInnovatorDataSet rs)
    {
        // A null data set throws ArgumentNullException before any value is read.
        ArgumentNullException.ThrowIfNull(rs);
        Id = rs.GetValue<string>("id");
        RelatedId = rs.GetValue<string>("related_id");
    }

    public string Id { get; }

    public string RelatedId { get; }
}
