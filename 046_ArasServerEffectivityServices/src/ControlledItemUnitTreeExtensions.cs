/*
 * Wraps Get-result item nodes as ControlledItemUnit objects and links them into a forest.
 * Conversion is lazy and pairs each node with the regulator nodes a caller-supplied selector picks
 * for it. The tree builder indexes units by a named property and by source_id. It adds each unit
 * as a SubUnit of every unit whose property value equals its source_id, and returns as roots the
 * units with no such parent.
 */
namespace Aras.Server.EffectivityServices
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Xml;
	using Aras.Server.Core;

	internal static class ControlledItemUnitTreeExtensions
	{
		/// <summary>
		/// Because the method is an iterator, all checks, including the null-argument ones, run
		/// only when the sequence is enumerated, and a node lacking an id throws only when
		/// enumeration reaches it.
		/// </summary>
		internal static IEnumerable<ControlledItemUnit> ConvertToControlledItemsUnits(
			this IEnumerable<XmlNode> controlledItemNodes,
			Func<XmlNode, IEnumerable<XmlNode>> regulatorsNodesSelector)
		{
			if (controlledItemNodes == null)
			{
				throw new ArgumentNullException(nameof(controlledItemNodes));
			}
			if (regulatorsNodesSelector == null)
			{
				throw new ArgumentNullException(nameof(regulatorsNodesSelector));
			}
			foreach (var controlledItemNode in controlledItemNodes)
			{
				if (string.IsNullOrEmpty(controlledItemNode.GetNodeElement("id")))
				{
					throw new ArgumentException($"The 'id' attribute/property is not found in: '{controlledItemNode.OuterXml}'");
				}
				yield return new ControlledItemUnit(controlledItemNode, regulatorsNodesSelector(controlledItemNode));
			}
		}

		internal static HashSet<ControlledItemUnit> ConstructTreeAndGetRootsBasedOnSourceRelatedRelations(
			this IEnumerable<ControlledItemUnit> controlledItemUnits,
			string binderRelatedPropertyName)
		{
			if (controlledItemUnits == null)
			{
				throw new ArgumentNullException(nameof(controlledItemUnits));
			}
			if (string.IsNullOrEmpty(binderRelatedPropertyName))
			{
				throw new ArgumentNullException(nameof(binderRelatedPropertyName));
			}
			var sourceNodesIndex = new Dictionary<string, HashSet<ControlledItemUnit>>();
			var binderRelatedPropNodesIndex = new Dictionary<string, HashSet<ControlledItemUnit>>();
			foreach (var controlledItemUnit in controlledItemUnits)
			{
				var controlledItemNode = controlledItemUnit.ControlledItemNode;
				var binderRelatedPropertyValue = controlledItemNode.GetNodeElement(binderRelatedPropertyName);
				// Units with no value for the property are left out of both indexes, so when a
				// tree is built they appear neither as roots nor as children.
				if (!string.IsNullOrEmpty(binderRelatedPropertyValue))
				{
					binderRelatedPropNodesIndex.GetOrCreateValue(binderRelatedPropertyValue).Add(controlledItemUnit);
					var sourceId = controlledItemNode.GetNodeElement("source_id");
					if (!string.IsNullOrEmpty(sourceId))
					{
						sourceNodesIndex.GetOrCreateValue(sourceId).Add(controlledItemUnit);
						continue;
					}
					// A unit that has the property must also have a source_id.
					throw new ArgumentException($"The 'source_id' property is null or empty: '{controlledItemNode.OuterXml}'");
				}
			}
			HashSet<ControlledItemUnit> roots;
			// Both indexes fill together, since a unit with the property either has a source_id or
			// throws; so the else branch means no unit carries the property.
			if (sourceNodesIndex.Keys.Any() && binderRelatedPropNodesIndex.Keys.Any())
			{
				roots = new HashSet<ControlledItemUnit>();
				var subUnitsByAscendantsIndex = new Dictionary<ControlledItemUnit, HashSet<ControlledItemUnit>>();
				foreach (var sourceNodeGroup in sourceNodesIndex)
				{
					var binderRelatedPropertyValue = sourceNodeGroup.Key;
					var sourceValueUnits = sourceNodeGroup.Value;
					// Units whose property equals this source_id become parents; a failed lookup
					// makes the child a root.
					binderRelatedPropNodesIndex.TryGetValue(binderRelatedPropertyValue, out var binderRelatedPropertyValueUnits);
					foreach (var sourceValueUnit in sourceValueUnits)
					{
						if (binderRelatedPropertyValueUnits != null)
						{
							foreach (var binderRelatedPropertyValueUnit in binderRelatedPropertyValueUnits)
							{
								// Rejects a pair where the intended parent is already recorded as
								// a sub-unit of this child, e.g. A (property x, source_id y) and B
								// (property y, source_id x): whichever link is added first, adding
								// the other one throws.
								if (subUnitsByAscendantsIndex.GetOrCreateValue(sourceValueUnit).Contains(binderRelatedPropertyValueUnit))
								{
									throw new InnovatorServerException($"The structure contains circular references. \r\nPlease check dependency between items: '{binderRelatedPropertyValueUnit.ControlledItemNode.GetNodeElement(binderRelatedPropertyName)}'\r\nand '{sourceValueUnit.ControlledItemNode.GetNodeElement(binderRelatedPropertyName)}'");
								}
								binderRelatedPropertyValueUnit.SubUnits.Add(sourceValueUnit);
								subUnitsByAscendantsIndex.GetOrCreateValue(binderRelatedPropertyValueUnit).Add(sourceValueUnit);
							}
							continue;
						}
						roots.Add(sourceValueUnit);
					}
				}
			}
			else
			{
				// Every unit becomes a root without sub-units.
				roots = new HashSet<ControlledItemUnit>(controlledItemUnits);
			}
			return roots;
		}
	}
}
