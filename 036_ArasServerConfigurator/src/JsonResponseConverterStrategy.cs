/*
 * Writes configurator results as JSON fragments appended to a shared StringBuilder, one call per
 * variable, value or combination. Variables become "id":index pairs, values become objects with
 * type and id, and each combination becomes an array whose entries are index lists or, for Error
 * behavior, a single bare index. The meta and final-response hooks append nothing, so any
 * separators, braces or wrapping around these fragments must come from the caller.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Aras.Server.Core.Configurator;

namespace Aras.Server.Configurator
{
    internal class JsonResponseConverterStrategy<TCombination> :
ResponseConverterStrategy<StringBuilder, TCombination>
where TCombination : System.Collections.Generic.IEnumerable<ExpressionTerm>
    {
        internal override void ProcessCombination(
            StringBuilder responseBuilder,
            TCombination combinationSet,
            Tuple<System.Collections.Generic.IList<int>, BehaviorType>[] combinationValueIndexes)
        {
            // A null builder or null index array writes nothing at all, not even empty brackets.
            if (responseBuilder == null || combinationValueIndexes == null)
            {
                return;
            }

            // Example: entries ({1,2}, non-Error), null, ({4,7}, Error) join to "[1,2],[],4" and
            // are appended as [[1,2],[],4].
            var combinationValuesBuilder = new StringBuilder(
                string.Join(
                    ",",
                    combinationValueIndexes.Select(x =>
                    {
                        if (x == null)
                        {
                            return "[]";
                        }

                        var indexes = x.Item1;
                        // Error behavior emits only the first index as a bare number, so indexes
                        // {4,7} give 4.
                        if (x.Item2 == BehaviorType.Error)
                        {
                            return indexes[0].ToString(CultureInfo.InvariantCulture);
                        }

                        // Indexes are joined with their default ToString, unlike the
                        // invariant-culture call used for the Error case.
                        return "[" + string.Join(",", indexes) + "]";
                    })));

            responseBuilder.Append('[').Append(combinationValuesBuilder).Append(']');
        }

        internal override void ProcessCombinationsMeta(StringBuilder responseBuilder)
        {
        }

        internal override void ProcessResponse(StringBuilder responseBuilder)
        {
        }

        internal override void ProcessValue(
            StringBuilder responseBuilder,
            System.Collections.Generic.KeyValuePair<ITermOperand, int> operand)
        {
            // Only the operand's type and id are written; the paired int value is not emitted in
            // JSON.
            responseBuilder?.Append(string.Format(
                CultureInfo.InvariantCulture,
                "{{\"type\":\"{0}\",\"id\":\"{1}\"}}",
                operand.Key.OperandType,
                operand.Key.GetId()));
        }

        internal override void ProcessVariable(
            StringBuilder responseBuilder,
            string variableId,
            int variableIndex)
        {
            // The id goes inside quotes as given and the index as an invariant-culture number,
            // e.g. "v1":3.
            responseBuilder?.Append(string.Format(
                CultureInfo.InvariantCulture,
                "\"{0}\":{1}",
                variableId,
                variableIndex));
        }
    }
}
