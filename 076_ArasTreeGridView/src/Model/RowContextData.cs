using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Aras.TreeGridView.Model
{
    /// <summary>
    /// Represents a part of the current tree grid structure needed in case <see cref="ShowMoreOffsetInfo"/> is used. 
    /// </summary>
    public class RowContextData
    {
        /// <summary>
        /// Dictionary where key is <see cref="TreeRow.Key"/> of a <see cref="TreeRow"/> and value is its IDs <see cref="TreeRowItemData"/>.
        /// </summary>
        public Dictionary<string, TreeRowItemData> Entries { get; }

        /// <summary>
        /// Initial constructor of <see cref="RowContextData"/>.
        /// </summary>
        public RowContextData()
        {
            // Created once and exposed without a setter, so callers fill the same instance instead
            // of replacing it.
            Entries = new Dictionary<string, TreeRowItemData>();
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            // ReSharper disable PossibleNullReferenceException
            return obj is RowContextData rowContextData 
                   && rowContextData.Entries.Count == Entries.Count 
                   && Entries.SequenceEqual(rowContextData.Entries);
            // ReSharper restore PossibleNullReferenceException
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Based on the keys of the dictionary, so two objects that Equals treats as equal
            // produce the same hash code.
            return Entries.Keys.Aggregate(Entries.Count, (hash, key) => hash ^ key.GetHashCode());
        }
    }
}
