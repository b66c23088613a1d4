/*
 * Declares the callbacks a response converter implements for a builder type T, with JSON
 * implementations appending to a StringBuilder and XML ones writing to an XmlWriter.
 */
using System;
using System.Collections.Generic;
using Aras.Server.Core.Configurator;

namespace Aras.Server.Configurator
{
    internal abstract class ResponseConverterStrategy<T, TCombination>
where TCombination : IEnumerable<ExpressionTerm>
    {
        internal abstract void ProcessValue(T responseBuilder, KeyValuePair<ITermOperand, int> operand);

        internal abstract void ProcessVariable(T responseBuilder, string variableId, int variableIndex);

        /// <summary>
        /// Each array entry pairs an index list with a behavior, and entries may be null; both
        /// shown implementations render a null entry as empty.
        /// </summary>
        internal abstract void ProcessCombination(
            T responseBuilder,
            TCombination combinationSet,
            Tuple<IList<int>, BehaviorType>[] combinationValueIndexes);

        internal abstract void ProcessCombinationsMeta(T responseBuilder);

        internal abstract void ProcessResponse(T responseBuilder);
    }
}
