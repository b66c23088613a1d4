/*
 * Rewrites a secure message get request in place before it runs. If comments are selected,
 * disabled_by_id is added to the select list. Existing relationship requests are pruned to the
 * flagged-by and visibility-filter types. Get requests for markup, audio, video, flagged-by and
 * visibility-filter relationships are then handed to CreateAndAppendNode together with a
 * condition. A Relationships element the request lacked is attached at the end.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Lorrelin.LorrelinManager.SecureMessage
{
    internal sealed class PopulateSecureMessageHandler : IActionHandler<PopulateSecureMessage>
    {
        private readonly IErrorLookup _errorLookup;
        private readonly IActionProcessor _actionProcessor;
        /// <summary>
        /// A value of true means the request does not yet ask for that relationship type. The
        /// pruning loop sets it to false when a matching Item is already present.
        /// </summary>
        private Dictionary<string, bool> necessaryRelationshipTypes = new Dictionary<string, bool>()
        {
            {"SecureMessageFlaggedBy", true},
            {"SecureMessageVisibilityFilter", true}
        };
        private Dictionary<string, string> secureMessageMarkupAttributes = new Dictionary<string, string>()
        {
            {"type", "SecureMessageMarkup"},
            {"action", "get"}
        };
        private Dictionary<string, string> secureMessageAudioAttributes = new Dictionary<string, string>()
        {
            {"type", "SecureMessageAudio"},
            {"action", "get"},
            {"select", "source_id,media_file"}
        };
        private Dictionary<string, string> secureMessageVideoAttributes = new Dictionary<string, string>()
        {
            {"type", "SecureMessageVideo"},
            {"action", "get"},
            {"select", "source_id,media_file"}
        };
        private Dictionary<string, string> secureMessageFlaggedByAttributes = new Dictionary<string, string>()
        {
            {"type", "SecureMessageFlaggedBy"},
            {"action", "get"},
            {"select", "flagged_by_id"}
        };
        private Dictionary<string, string> secureMessageVisibilityFilterAttributes = new Dictionary<string, string>()
        {
            {"type", "SecureMessageVisibilityFilter"},
            {"action", "get"},
            {"select", "is_creator,related_id"},
            {"related_expand", "0"}
        };

        public PopulateSecureMessageHandler(IErrorLookup errorLookup, IActionProcessor actionProcessor)
        {
            _errorLookup = errorLookup;
            _actionProcessor = actionProcessor;
        }

        public void Invoke(PopulateSecureMessage action)
        {
            XmlDocument inOm = action.InDom;
            XmlElement itemNode = inOm.GetNotNullRequestItem(_errorLookup);
            string select = itemNode.GetAttribute("select");
            // The check is a substring match. A select of "title,comments" becomes
            // "title,comments, disabled_by_id", while an empty or missing select is left alone.
            if (!string.IsNullOrEmpty(select) && select.Contains("comments") && !select.Contains("disabled_by_id"))
            {
                itemNode.SetAttribute("select", select + ", disabled_by_id");
            }

            var relationships = (XmlElement) inOm.SelectSingleNode("Item/Relationships");
            var buildRelationships = false;
            if (relationships == null)
            {
                relationships = inOm.CreateElement("Relationships");
            }
            else
            {
                buildRelationships = true;
                // ToList takes a snapshot first, because removing children while iterating the
                // live XmlNodeList could skip siblings.
                foreach (XmlNode relationship in relationships.SelectNodes("Item").Cast<XmlNode>().ToList())
                {
                    var type = ((XmlElement) relationship).GetAttribute("type");
                    if (!necessaryRelationshipTypes.ContainsKey(type))
                    {
                        relationships.RemoveChild(relationship);
                    }
                    else
                    {
                        necessaryRelationshipTypes[type] = false;
                    }
                }
            }

            var classification = inOm.GetItemProperty("classification");
            // Each media condition is true when classification is empty or exactly matches, using
            // a case-sensitive ordinal comparison. With classification "Audio" only the audio
            // condition is true. With none set, all three are true.
            _actionProcessor.Process(new CreateAndAppendNode(
                inOm,
                secureMessageMarkupAttributes,
                string.IsNullOrEmpty(classification) || string.Equals(classification, "Markup", System.StringComparison.Ordinal),
                relationships));

            _actionProcessor.Process(new CreateAndAppendNode(
                inOm,
                secureMessageAudioAttributes,
                string.IsNullOrEmpty(classification) || string.Equals(classification, "Audio", System.StringComparison.Ordinal),
                relationships));

            _actionProcessor.Process(new CreateAndAppendNode(
                inOm,
                secureMessageVideoAttributes,
                string.IsNullOrEmpty(classification) || string.Equals(classification, "Video", System.StringComparison.Ordinal),
                relationships));

            // These two use the flags from the pruning loop, so a type the caller already
            // requested gets false here.
            _actionProcessor.Process(new CreateAndAppendNode(
                inOm,
                secureMessageFlaggedByAttributes,
                necessaryRelationshipTypes["SecureMessageFlaggedBy"],
                relationships));

            _actionProcessor.Process(new CreateAndAppendNode(
                inOm,
                secureMessageVisibilityFilterAttributes,
                necessaryRelationshipTypes["SecureMessageVisibilityFilter"],
                relationships));
            
            // The import comes last because ImportNode makes a deep copy. Anything added to the
            // detached element after the import would not reach the document.
            if (!buildRelationships)
            {
                inOm.DocumentElement.AppendChild(inOm.ImportNode(relationships, true));
            }
        }
    }
}
