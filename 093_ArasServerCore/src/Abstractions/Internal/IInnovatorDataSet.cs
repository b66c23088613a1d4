using System;
using System.Collections.Generic;

namespace Aras.Server.Core.Abstractions.Internal
{
    /// <summary>
    /// Forward-only rows of one select, positioned on the current row until Eof.
    /// </summary>
    public interface IInnovatorDataSet : IDisposable
    {
        bool Eof { get; }

        bool HasRows { get; }

        int RowsNumber { get; }

        /// <summary>The values of the current row, in column order.</summary>
        Array Fields { get; }

        object this[string name] { get; }

        /// <summary>The column value, or defaultValue when it is NULL.</summary>
        object this[string name, object defaultValue] { get; }

        object this[int index] { get; }

        object this[int index, object defaultValue] { get; }

        bool MoveNext();

        void MoveFirst();

        bool IsNull(string name);

        /// <summary>The column value converted to T; default(T) when it is NULL.</summary>
        T GetValue<T>(string name);

        T GetValue<T>(string name, T defaultValue);

        /// <summary>The value of the column at that position converted to T; default(T) when it is NULL.</summary>
        T GetValue<T>(int index);

        /// <summary>Moves through the remaining rows, yielding this set positioned on each.</summary>
        IEnumerable<IInnovatorDataSet> Enumerate();
    }
}
