/*
 * Holds the inputs for an action request: a map from string keys to source item XML, plus a
 * relationship type, a relationship name and an item property mode. All four values are fixed at
 * construction, and only read-only properties expose them.
 */
using Aras.Mediator;
using Aras.Server.Core;
using System.Collections.Generic;
using System.Xml;

namespace Aras.Server.Workflow.Abstractions.Internal
{
    public sealed class CopyRelationshipsFromTemplate : IAction
    {
        /// <summary>
        /// Wraps a single source item in a one-entry dictionary keyed by templateId and then calls
        /// the main constructor; a null templateId throws from the dictionary initializer.
        /// </summary>
        public CopyRelationshipsFromTemplate(XmlElement sourceItem, string templateId, ItemTypeInfo templateRelationship,
            string relationshipName, string itemPropertyMode)
            :this(new Dictionary<string, XmlElement>(1)
            {
                { templateId, sourceItem }
            }, templateRelationship, relationshipName, itemPropertyMode)
        {
        }

        public CopyRelationshipsFromTemplate(Dictionary<string, XmlElement> dictionary, ItemTypeInfo templateRelationship,
            string relationshipName, string itemPropertyMode)
        {
            // Keeps the caller's dictionary reference rather than copying it, so later changes
            // made through that reference show up here.
            this.Dictionary = dictionary;
            this.TemplateRelationship = templateRelationship;
            this.RelationshipName = relationshipName;
            this.ItemPropertyMode = itemPropertyMode;
        }

        public Dictionary<string, XmlElement> Dictionary { get; }

        public ItemTypeInfo TemplateRelationship { get; }

        public string RelationshipName { get; }

        public string ItemPropertyMode { get; }
    }
}
