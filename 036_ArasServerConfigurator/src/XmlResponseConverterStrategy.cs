/*
 * Writes configurator results as XML elements through a caller-supplied XmlWriter, offering the
 * same callbacks as the JSON strategy. Variables become empty variable elements with id and order
 * attributes. Values become value elements carrying type and order attributes around the operand
 * id. Each combination becomes a combination element with one value child per index entry. The
 * meta and final-response hooks write nothing, so document start, root elements and any meta
 * sections are left to the caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Aras.Server.Core.Configurator;

namespace Aras.Server.Configurator
{
    internal class XmlResponseConverterStrategy<TCombination> :
ResponseConverterStrategy<XmlWriter, TCombination>
where TCombination : IEnumerable<ExpressionTerm>
    {
        internal override void ProcessCombination(
            XmlWriter responseBuilder,
            TCombination combinationSet,
            Tuple<IList<int>, BehaviorType>[] combinationValueIndexes)
        {
            // A null writer or null index array writes no combination element at all.
            if (responseBuilder == null || combinationValueIndexes == null)
            {
                return;
            }

            responseBuilder.WriteStartElement("combination");

            foreach (var combinationValueIndex in combinationValueIndexes)
            {
                responseBuilder.WriteStartElement("value");
                // Each entry becomes its comma-joined indexes, e.g. {1,2} gives
                // <value>1,2</value>. A null entry yields an empty value element, and Error
                // behavior is not treated specially here.
                responseBuilder.WriteString(
                    combinationValueIndex == null
                        ? string.Empty
                        : string.Join(",", combinationValueIndex.Item1));

                responseBuilder.WriteEndElement();
            }

            responseBuilder.WriteEndElement();
        }

        internal override void ProcessCombinationsMeta(XmlWriter responseBuilder)
        {
        }

        internal override void ProcessResponse(XmlWriter responseBuilder)
        {
        }

        internal override void ProcessValue(
            XmlWriter responseBuilder,
            KeyValuePair<ITermOperand, int> operand)
        {
            if (responseBuilder == null)
            {
                return;
            }

            var tOperand = operand.Key;
            responseBuilder.WriteStartElement("value");
            responseBuilder.WriteAttributeString("type", tOperand.OperandType.ToString());
            // The order attribute carries the operand's paired int, written in invariant culture.
            responseBuilder.WriteAttributeString(
                "order",
                operand.Value.ToString(CultureInfo.InvariantCulture));

            // The operand id is element text, so the writer escapes it as character data.
            responseBuilder.WriteString(tOperand.GetId());
            responseBuilder.WriteEndElement();
        }

        internal override void ProcessVariable(
            XmlWriter responseBuilder,
            string variableId,
            int variableIndex)
        {
            // As with values, a null writer is skipped silently rather than throwing.
            if (responseBuilder == null)
            {
                return;
            }

            responseBuilder.WriteStartElement("variable");
            responseBuilder.WriteAttributeString("id", variableId);
            responseBuilder.WriteAttributeString(
                "order",
                variableIndex.ToString(CultureInfo.InvariantCulture));

            responseBuilder.WriteEndElement();
        }
    }
}
