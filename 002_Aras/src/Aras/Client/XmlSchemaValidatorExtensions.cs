/*
 * Drives an XmlSchemaValidator by hand to ask what the schema allows at a point in a tree, without
 * a real document to validate. Each query opens the parent element, ends its attribute phase, and
 * replays or skips children up to a position. It then either reads the expected particles or
 * checks whether each name is accepted. Names become qualified names through the helper, and
 * validator exceptions are swallowed and turned into Invalid validity or false. The validator
 * keeps its own position state, so the call order matters: start the element, end its attributes,
 * then handle content or end the element.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;

namespace Aras.Client
{
    static class XmlSchemaValidatorExtensions
    {
        /// <summary>
        /// Gets the list of elements that may be appended to parent
        /// after particular position.
        /// </summary>
        /// <param name="validator">The validator</param>
        /// <param name="validatorHelper">Validator helper</param>
        /// <param name="contextNode">The parent node</param>
        /// <param name="childIndexInContextNode">The position</param>
        /// <returns>The list of valid particles after specified position</returns>
        internal static XmlSchemaParticle[] GetAppendCandidates(this XmlSchemaValidator validator,
            XmlSchemaValidatorHelper validatorHelper, XmlNode contextNode, int childIndexInContextNode)
        {
            // The parent is opened and its attributes ended, because the validator reports content
            // particles only after the attribute phase is over.
            XmlQualifiedName parent = validatorHelper.GetXmlQualifiedNameByNodeName(contextNode.Name);
            StartElementValidation(validator, parent);
            SkipAttributesValidation(validator, null);

            //for each child start element validation and skip element validation right after until desired position is    reached
            int currentChildPosition = 0;
            // Only element children move the validator; each is skipped as a whole, and the loop
            // stops after consuming the element at childIndexInContextNode. For example, index 1
            // with children a, text, b, c replays a and b, so the particles allowed after b are
            // returned. A negative index acts like 0, and with fewer elements all of them are
            // consumed.
            foreach (XmlNode child in contextNode.ChildNodes)
            {
                if (child is XmlElement)
                {
                    XmlQualifiedName childName = validatorHelper.GetXmlQualifiedNameByNodeName(child.Name);
                    SkipElementValidation(validator, childName);
                    if (currentChildPosition >= childIndexInContextNode)
                        break;
                    currentChildPosition++;
                }
            }
            return validator.GetExpectedParticles();
        }

        /// <summary>
        /// Gets the list of elements that may be inserted into parent.
        /// </summary>
        /// <param name="validator">The schema validator object</param>
        /// <param name="validatorHelper">The validator helper object</param>
        /// <param name="contextNode">The parent node</param>
        /// <returns>The list of elements that may be inserted</returns>
        internal static XmlSchemaParticle[] GetInsertCandidates(this XmlSchemaValidator validator,
            XmlSchemaValidatorHelper validatorHelper, XmlNode contextNode)
        {
            XmlQualifiedName parent = validatorHelper.GetXmlQualifiedNameByNodeName(contextNode.Name);
            StartElementValidation(validator, parent);
            SkipAttributesValidation(validator, null);
            // No children are replayed, so the result is what the schema allows as the first child
            // of the parent.
            return validator.GetExpectedParticles();
        }

        /// <summary>
        /// Checks is the candidate can be appended at position in the context node specified
        /// </summary>
        /// <param name="validator">The schema validator object</param>
        /// <param name="validatorHelper">The validator helper object</param>
        /// <param name="contextNode">The parent node</param>
        /// <param name="childIndexInContextNode">The position</param>
        /// <param name="candidateName">The candidate name</param>
        /// <returns>True if is the candidate can be appended, false otherwise</returns>
        internal static bool TryCandidateAt(this XmlSchemaValidator validator, XmlSchemaValidatorHelper validatorHelper, XmlNode contextNode, int childIndexInContextNode, XmlQualifiedName candidateName)
        {
            // A single name is wrapped in a list so the multi-candidate check does the work.
            var candidateNames = new List<XmlQualifiedName> { candidateName};
            return TryCandidatesAt(validator, validatorHelper, contextNode, childIndexInContextNode, candidateNames);
        }

        /// <summary>
        /// Checks is the candidate can be appended at position in the context node specified
        /// </summary>
        /// <param name="validator">The schema validator object</param>
        /// <param name="validatorHelper">The validator helper object</param>
        /// <param name="contextNode">The parent node</param>
        /// <param name="childIndexInContextNode">The position</param>
        /// <param name="candidates">The candidate names</param>
        /// <returns>True if is the candidate can be appended, false otherwise</returns>
        internal static bool TryCandidatesAt(this XmlSchemaValidator validator, XmlSchemaValidatorHelper validatorHelper,
            XmlNode contextNode, int childIndexInContextNode, IEnumerable<XmlQualifiedName> candidates)
        {
            // The result starts true, and any rejected element along the way turns it false while
            // the remaining steps still run.
            bool result = true;

            //start context node validation
            XmlQualifiedName parent = validatorHelper.GetXmlQualifiedNameByNodeName(contextNode.Name);
            StartElementValidation(validator, parent);
            SkipAttributesValidation(validator, null);

            // An accepted name is skipped to its end, so the next sibling is checked against the
            // content model; a rejected name only flips the result.
            Action<XmlQualifiedName> validateAvailability = (elementName) =>
            {
                XmlSchemaInfo info = StartElementValidation(validator, elementName);
                if (info.Validity == XmlSchemaValidity.Invalid)
                {
                    result = false;
                    return;
                }
                validator.SkipAttributesValidation(null);
                validator.SkipToEndElement(info);
            };
            // Positions count every child node, text included, unlike GetAppendCandidates, which
            // counts only elements. Children before the position are replayed, then the candidates
            // in order, then the rest. For children a, text, b and position 2, a is replayed, the
            // text is passed over, the candidates follow and b comes last.
            int numberOfChilds = contextNode.ChildNodes.Count;
            Func<int, XmlQualifiedName> getChildName = index =>
            {
                var missingChild = contextNode.ChildNodes[index];
                // Text, comments and other non-element nodes yield null and are passed over,
                // though they still take up an index.
                if (!(missingChild is XmlElement))
                    return null;
                var childName = validatorHelper.GetXmlQualifiedNameByNodeName(missingChild.Name);
                return childName;
            };
            //Do checks if node can be added at position specified
            int indexOfCurrentChild = 0;
            //validate missing before position
            for (; indexOfCurrentChild < childIndexInContextNode; indexOfCurrentChild++)
            {
                var childName = getChildName(indexOfCurrentChild);
                if (childName != null)
                    validateAvailability(childName);
            }
            //validate candidates
            foreach (var qName in candidates)
            {
                // Candidates are checked in enumeration order, so the same names in another order
                // can give a different answer.
                validateAvailability(qName);
            }
            //validate missing after position
            for (; indexOfCurrentChild < numberOfChilds; indexOfCurrentChild++)
            {
                var childName = getChildName(indexOfCurrentChild);
                if (childName != null)
                    validateAvailability(childName);
            }
            return result;
        }

        /// <summary>
        /// Starts validation for an element named by the new element's Name.
        /// </summary>
        /// <param name="validator">The schema validator object</param>
        /// <param name="nodeName">The name of the node</param>
        internal static XmlSchemaInfo StartElementValidation(this XmlSchemaValidator validator, XmlQualifiedName nodeName)
        {
            var info = new XmlSchemaInfo();
            try
            {
                // Any exception from ValidateElement is turned into Invalid validity, so callers
                // read the returned info rather than catching.
                validator.ValidateElement(nodeName.Name, nodeName.Namespace, info);
            }
            catch (Exception)
            {
                info.Validity = XmlSchemaValidity.Invalid;
            }
            return info;
        }

        /// <summary>
        /// Validates object's value after reading all attribute nodes.
        /// The function must be used only for simple elements
        /// </summary>
        /// <param name="validator">The schema validator object</param>
        /// <param name="value">Node typed value</param>
        internal static bool EndSimpleElementValidation(this XmlSchemaValidator validator, Object value)
        {
            var info = new XmlSchemaInfo();
            try
            {
                // value is the element's typed content for the simple-type end check. Both an
                // exception and an Invalid validity yield false.
                validator.ValidateEndElement(info,value);
            }
            catch (Exception)
            {
                return false;
            }
            return info.Validity != XmlSchemaValidity.Invalid;
        }

        /// <summary>
        /// Validates object's value after reading all attribute nodes.
        /// The function must be used only for complex elements
        /// </summary>
        /// <param name="validator">The schema validator object</param>
        internal static bool EndComplexElementValidation(this XmlSchemaValidator validator)
        {
            var info = new XmlSchemaInfo();
            try
            {
                // The complex-type end check takes no value; an exception or an Invalid validity
                // yields false.
                validator.ValidateEndElement(info);
            }
            catch (Exception)
            {
                return false;
            }
            return info.Validity != XmlSchemaValidity.Invalid;
        }

        /// <summary>
        /// Skips element
        /// </summary>
        /// <param name="validator">The schema validator object</param>
        /// <param name="nodeName">The node name of the element to skip</param>
        internal static void SkipElementValidation(this XmlSchemaValidator validator, XmlQualifiedName nodeName)
        {
            // The start result is ignored, and SkipToEndElement closes the element without
            // checking its content, so only its place among siblings counts.
            validator.StartElementValidation(nodeName);
            validator.SkipAttributesValidation(null);
            validator.SkipToEndElement(null);
        }

        /// <summary>
        /// Skips attributes validation by calling ValidateEndOfAttributes.
        /// Determines whether the specified schema information is valid;
        /// if so, post-schema-validation infoset contributions are made available;
        /// otherwise, the customer is expected to throw an appropriate exception.
        /// </summary>
        /// <param name="validator">The schema validator object</param>
        /// <param name="info">The schema info</param>
        internal static void SkipAttributesValidation(this XmlSchemaValidator validator, XmlSchemaInfo info)
        {
            try
            {
                // Any error raised while ending the attribute phase, such as for a required
                // attribute never supplied, is swallowed so the caller can go on to content.
                validator.ValidateEndOfAttributes(info);
            }
            catch (Exception)
            {
            }
        }
    }
}
