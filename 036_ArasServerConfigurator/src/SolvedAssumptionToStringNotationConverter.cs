/*
 * Turns solver combinations into an XML document or a JSON string in which each distinct value
 * appears once. Every combination is a sequence of terms whose left operand names a variable and
 * whose right operand is a value. Variables are numbered by their position in variableList. Values
 * are numbered in the order they first appear across all combinations. Each combination is written
 * as, per variable, a list of those value numbers, while the strategy object decides the exact
 * markup. The value table is known only after the last combination, so it is filled in afterwards.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using System.Linq;
using Aras.Server.Core.Configurator;


namespace Aras.Server.Configurator
{
	internal static class SolvedAssumptionToStringNotationConverter
	{
		internal static XmlDocument TransformToXml<TCombination>(
			IEnumerable<IEnumerable<ExpressionTerm>> combinations,
			IEnumerable<Variable> variableList,
			XmlResponseConverterStrategy<TCombination> responseConverterStrategy)
			where TCombination: IEnumerable<ExpressionTerm>
		{
			var result = new XmlDocument();
			var resultDocument = result.AppendChild(result.CreateElement("Result"));
			// The header is written only when the first combination arrives, so no combinations
			// leaves just an empty Result element.
			bool transformStarted = false;
			var values = new Dictionary<ITermOperand, int>();

			using (var writer = resultDocument.CreateNavigator().AppendChild())			
			{
				var variables = new Dictionary<string, Tuple<int, BehaviorType>>();
				int variableCount = 0;
				int valueCount = 0;
				foreach (var combination in combinations)
				{
					if (!transformStarted)
					{
						transformStarted = true;
						writer.WriteStartElement("combinations-meta");
						writer.WriteStartElement("variables");
						// ToDictionary throws on duplicate variable Ids. The strategy writes each
						// variable while the dictionary is being built, in list order, with its
						// index.
						variables = variableList.Select(
							(variable, index) => KeyValuePair.Create(variable, index))
										.ToDictionary(
											kvp => kvp.Key.Id,
											kvp =>
											{
												responseConverterStrategy.ProcessVariable(writer, kvp.Key.Id, kvp.Value);
											 	return Tuple.Create(kvp.Value, kvp.Key.BehaviorType);
											});
						writer.WriteEndElement(); // variables
						// Writes an empty values element to be filled after all combinations, once
						// the value table is complete.
						writer.WriteElementString("values", null);
						responseConverterStrategy.ProcessCombinationsMeta(writer);
						writer.WriteEndElement(); // combinations-meta
						variableCount = variables.Count;
						writer.WriteStartElement("combinations");
					}

					var variableIdValueMapping = GetCombinationValueIndexes(combination, variables, variableCount, ref values, ref valueCount);
					// The cast throws if a combination is not actually a TCombination.
					responseConverterStrategy.ProcessCombination(writer, (TCombination)combination, variableIdValueMapping);
				}
				if (transformStarted)
				{
					responseConverterStrategy.ProcessResponse(writer);
					writer.WriteEndElement(); // combinations							
				}
			}

			if (transformStarted)
			{
				// The first writer is already disposed here, so its output is in the document and
				// the placeholder can be found relative to Result.
				using (var writer = resultDocument.SelectSingleNode("combinations-meta/values").CreateNavigator().AppendChild())
				{
					foreach(var pair in values)
					{
						responseConverterStrategy.ProcessValue(writer, pair);
					}
				}
				
			}
			return result;
		}

		internal static string TransformToJson<TCombination>(
			IEnumerable<IEnumerable<ExpressionTerm>> combinations,
			IEnumerable<Variable> variableList,
			JsonResponseConverterStrategy<TCombination> responseConverterStrategy)
			where TCombination : IEnumerable<ExpressionTerm>
		{
			var variables = new Dictionary<string, Tuple<int, BehaviorType>>();
			var values = new Dictionary<ITermOperand, int>();

			int variableCount = 0;
			int valueCount = 0;

			bool transformStarted = false;

			var combinationsBuilder = new StringBuilder();
			combinationsBuilder.Append('{');
			foreach (var combination in combinations)
			{
				if (!transformStarted)
				{
					transformStarted = true;
					
					combinationsBuilder.Append("\"combinations-meta\":{");

					combinationsBuilder.Append("\"variables\":{");
					variables = variableList.Select((variable, index) => KeyValuePair.Create(variable, index)).ToDictionary(kvp => kvp.Key.Id, kvp =>
					{
						var variableId = kvp.Key.Id;
						var valueId = kvp.Value;
						// A comma precedes every variable except index 0.
						if (valueId != 0)
						{
							combinationsBuilder.Append(',');
						}

						responseConverterStrategy.ProcessVariable(combinationsBuilder, variableId, valueId);
						return Tuple.Create(valueId, kvp.Key.BehaviorType);
					});
					combinationsBuilder.Append("},");

					combinationsBuilder.Append("\"values\":[");
					// This placeholder is replaced by the value list once every combination has
					// been read.
					combinationsBuilder.Append("#values#");
					combinationsBuilder.Append(']');

					responseConverterStrategy.ProcessCombinationsMeta(combinationsBuilder);

					combinationsBuilder.Append("},");

					combinationsBuilder.Append("\"combinations\":");
					combinationsBuilder.Append('[');

					variableCount = variables.Count;
				}
				else
				{
					// Commas go between combinations, not before the first.
					combinationsBuilder.Append(',');
				}				

				var variableIdValueMapping = GetCombinationValueIndexes(combination, variables, variableCount, ref values, ref valueCount);
				responseConverterStrategy.ProcessCombination(combinationsBuilder, (TCombination)combination, variableIdValueMapping);
			}
			if (transformStarted)
			{
				combinationsBuilder.Append(']');
			}
			// Unlike the XML path, the strategy's response section is written even when there are
			// no combinations.
			responseConverterStrategy.ProcessResponse(combinationsBuilder);
			combinationsBuilder.Append('}');
			// The placeholder is replaced only when at least one variable was listed.
			if (variableCount > 0)
			{
				var valuesString = new StringBuilder();
				foreach (var value in values)
				{
					responseConverterStrategy.ProcessValue(valuesString, value);
					valuesString.Append(',');
				}
				// The last trailing comma is dropped. If no value was recorded, the list stays
				// empty.
				combinationsBuilder.Replace("#values#", valuesString.ToString(0, Math.Max(0, valuesString.Length - 1)));
			}

			return combinationsBuilder.ToString();
		}

		/// <summary>
		/// Maps one combination to an array slot per variable index holding that variable's value
		/// numbers and behavior. A slot stays null if no term for that variable has a right
		/// operand. The value table and counter are shared across calls, so numbers stay the same
		/// for the whole response. Example: variables v1→0 and v2→1, empty table, terms v1=a, v2=b,
		/// v1=c give [([0,2], v1's behavior), ([1], v2's behavior)]. A term naming an unlisted
		/// variable throws KeyNotFoundException.
		/// </summary>
		private static Tuple<IList<int>, BehaviorType>[] GetCombinationValueIndexes(
			IEnumerable<ExpressionTerm> combination, 
			Dictionary<string, Tuple<int, BehaviorType>> variableIds, 
			int variableIdCount, 
			ref Dictionary<ITermOperand, int> values,
			ref int valuesCount)
		{
			var variableIdValueMapping = new Tuple<IList<int>, BehaviorType>[variableIdCount];

			foreach (var term in combination)
			{
				var variableId = term.OperandLeft.GetId();
				var variableIndex = variableIds[variableId].Item1;
				var variableBehavior = variableIds[variableId].Item2;
				var operand = term.OperandRight;
				if (operand != null)
				{
					int valueIndex;

					// A value seen before, as judged by the dictionary's key comparison, reuses
					// its earlier number.
					if (!values.ContainsKey(operand))
					{
						valueIndex = valuesCount++;
						values.Add(operand, valueIndex);
					}
					else
					{
						valueIndex = values[operand];
					}

					if (variableIdValueMapping[variableIndex] == null)
					{
						variableIdValueMapping[variableIndex] = Tuple.Create((IList<int>)new List<int>(), variableBehavior);
					}

					variableIdValueMapping[variableIndex].Item1.Add(valueIndex);
				}
			}

			return variableIdValueMapping;
		}
	}
}
