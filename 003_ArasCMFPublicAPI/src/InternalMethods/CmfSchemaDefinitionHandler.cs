/*
 * Regenerates the server-side schema that backs a CMF content type. Main reads the request item,
 * sends one nested AML get built by the static query methods, and wraps the result in a
 * DocumentType model. A non-empty method_action attribute runs a migration and returns early.
 * Otherwise a non-delete request refreshes client events and actions, deletes children that
 * request state lists under the content type id, and queues the schema types; a delete request
 * removes the container event and action and queues every generated type for deletion. In both
 * cases the handler then applies the model, removes stale views of queued types, adds the queued
 * types, and echoes the request item back.
 */
using System;
using System.Collections.Generic;
using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Constants = Aras.CMF.PublicAPI.CmfMethodConstants;

namespace Aras.CMF.PublicAPI.InternalMethods
{
    internal class CmfSchemaDefinitionHandler : IInternalMethod
    {
        /// <summary>
        /// Dependencies injected through the constructor and passed on to the DocumentType model
        /// calls; _requestState is also indexed by content type id to read the list of deleted
        /// children.
        /// </summary>
        private readonly IServerConnection _serverConnection;
        private readonly IErrorLookup _errorLookup;
        private readonly IContextState _requestState;
        private readonly IDatabase _database;
        private readonly ISecurityPermissions _securityPermissions;

        #region Xml Render Constants

        /// <summary>
        /// Building blocks for the AML query text; PropertyBegin and PropertyEnd are format
        /// templates whose {0} is a property name.
        /// </summary>
        private const string RelationshipsBegin = "<Relationships>\n";
        private const string RelationshipsEnd = "</Relationships>\n";
        private const string PropertyBegin = "<{0}>\n";
        private const string PropertyEnd = "</{0}>\n";
        private const string AmlBegin = "<AML>\n";
        private const string AmlEnd = "</AML>";
        private const string ItemEnd = "</Item>";

        /// <summary>
        /// Each nesting level indents by IndentSize spaces of IndentChar; these values only set the
        /// layout of the generated text.
        /// </summary>
        private const char IndentChar = ' ';
        private const int IndentSize = 2;

        #endregion

        /// <summary>
        /// Stores the dependencies as given and checks none of them for null.
        /// </summary>
        public CmfSchemaDefinitionHandler(IContextState requestState, IDatabase database, IErrorLookup errorLookup, IServerConnection serverConnection, ISecurityPermissions securityPermissions)
        {
            _serverConnection = serverConnection;
            _errorLookup = errorLookup;
            _requestState = requestState;
            _database = database;
            _securityPermissions = securityPermissions;
        }

        /// <summary>
        /// Entry point. inDom holds the request item and outDom receives the reply; eventData is
        /// not read. The order matters: the model must be loaded before any branch, deletions run
        /// before the model is applied, and old views are removed before new types are added.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Aras.Security", "IA1000:Improper escaping of Special Elements used in an AML Query", Justification = "AML contains only inner values")]
        public void Main(System.Xml.XmlDocument inDom, System.Xml.XmlDocument outDom, object eventData)
        {
            // Every item in this method, and the ItemObjectContext built later, goes through this
            // Innovator.
            var inn = new Innovator(_serverConnection);

            // Takes the request item from inDom through the Soap helper, using the error lookup.
            var inputRootItem = Soap.GetNotNullRequestItem(inDom, _errorLookup);

            // The request is copied into an IOM item so that getID, getAttribute and getAction can
            // be used. This item is also what gets written to outDom.
            var inputDocument = inn.newItem();
            inputDocument.loadAML(inputRootItem.OuterXml);
            var outputDocument = inn.newItem();
            // Wraps the nested get for the requested id in AML tags. With indent 2, the text
            // starts with two spaces and then the cmf_ContentType Item, id set from the request,
            // action get.
            var aml = $"{AmlBegin}{GetDocumentTypeQuery(indent: 2, id: inputDocument.getID())}\n{AmlEnd}";

            outputDocument.loadAML(aml);
            // apply returns a new result item, which replaces the query item.
            outputDocument = outputDocument.apply();

            // The result is checked before any model is built from it.
            ItemContext.AssertItem(outputDocument);
            var itemObjectContext = new ItemObjectContext(inn);
            var documentType = itemObjectContext.New<DocumentType>(outputDocument);

            // A migration short-circuits the method: no client event checks, deletes, view cleanup
            // or queue apply run, and the output is the input item as it stands after
            // ApplyMigrationAction.
            var attributeAction = inputDocument.getAttribute(Constants.MigrationAttributeAction);

            if (!string.IsNullOrEmpty(attributeAction))
            {
                documentType.ApplyMigrationAction(attributeAction, inputDocument, _requestState, _database, _securityPermissions);
                outDom.LoadXml(inputDocument.dom.OuterXml);
                return;
            }

            // Only the non-delete branch fills typeQueue. On delete it stays empty, so the later
            // View cleanup loop runs zero times.
            var typeQueue = new PolymorphicQueue();

            // Plain string inequality, so only an action of exactly delete takes the else branch.
            if (inputDocument.getAction() != Constants.ActionDelete)
            {
                documentType.LinkedItemType.CheckUpdateClientEvents(itemObjectContext);
                documentType.LinkedItemType.CheckUpdateItemActions(itemObjectContext);
                // The generated types of removed children that an earlier step in the same request
                // listed under this content type id; none when no step did.
                var deletedChildren = (List<string>)_requestState[documentType.ID] ?? new List<string>();
                // Deletion happens only when some earlier step listed children. The generated
                // types are deleted first, then the same ids are removed from the model before the
                // schema is populated.
                if (deletedChildren.Count > 0)
                {
                    PolymorphicQueue.ApplyUntypedDelete(itemObjectContext, deletedChildren);
                    documentType.RemoveDeletedChildren(deletedChildren);
                }
                // Fills typeQueue with the element and property types that the later View cleanup
                // and add steps work on.
                documentType.PopulateSchemaImplementation(typeQueue);
            }
            else
            {
                // A separate queue used only for deletion; it starts with the linked ItemType id.
                var polyQueue = new PolymorphicQueue();
                polyQueue.DocumentTypes.Add(documentType.LinkedItemType.ID);

                // The client event query loads only the related Method's name, which is what this
                // predicate compares.
                Func<ClientEvent, bool> deleteMethod = e => e.Method.Name == Constants.SoftcodeMethodOnShowCmfContainer;
                ItemContextGroupOperations.Delete(documentType.LinkedItemType.ClientEvents, deleteMethod);
                // The Item Action query loads related_id without expanding it, so the fixed id is
                // compared directly.
                Func<ItemAction, bool> deleteAction = a => a.RelatedId == Constants.HardcodeActionRecalculateContentViews;
                ItemContextGroupOperations.Delete(documentType.LinkedItemType.Actions, deleteAction);

                var deletedList = new List<string>();
                
                // For each element, the id is read before GeneratedType is set to null; reversing
                // these steps would read the id from a null reference. The item is marked edit
                // with the link cleared.
                foreach (var docElement in documentType.Elements)
                {
                    polyQueue.ElementTypes.Add(docElement.GeneratedType.ID);

                    deletedList.Add(docElement.GeneratedType.ID);
                    docElement.GeneratedType = null;
                    docElement.Item.setAction(Constants.ActionEdit);

                    // The same steps run for each property of the element.
                    foreach (var docProperty in docElement.Properties)
                    {
                        polyQueue.PropertyTypes.Add(docProperty.GeneratedType.ID);

                        deletedList.Add(docProperty.GeneratedType.ID);
                        docProperty.GeneratedType = null;
                        docProperty.Item.setAction(Constants.ActionEdit);
                    }
                }

                // Deletes every queued type, then drops the same ids from the model.
                polyQueue.Apply(itemObjectContext, Constants.ActionDelete);
                documentType.RemoveDeletedChildren(deletedList);

            }
            // Runs after either branch and before the view cleanup, passing skip as the action.
            ItemContextOperations.Apply(documentType, Constants.ActionSkip);

            // Holds element type ids, then property type ids; the queue's document types are not
            // included.
            var unboundedViews = new List<string>();
            unboundedViews.AddRange(typeQueue.ElementTypes);
            unboundedViews.AddRange(typeQueue.PropertyTypes);
            
            foreach (var docElementType in unboundedViews)
            {
                // Gets the ItemType by id with its View relationships; the id is escaped with
                // SecurityElement.Escape before it goes into the attribute.
                var sql = $"<AML><Item type='ItemType' id='{System.Security.SecurityElement.Escape(docElementType)}' action='get' ><Relationships><Item type='View' action='get'/></Relationships></Item></AML>";
                var viewsResult = itemObjectContext.Innovator.applyAML(sql).getItemsByXPath(Item.XPathResult + "/Item[@type='ItemType']/Relationships/Item[@type='View']");
                // A type with no View has nothing to remove.
                if (viewsResult.getItemCount() == 0)
                {
                    continue;
                }

                // Only the first View is handled: the relationship is deleted first, then the item
                // it points to through related_id, which is still held from the get result.
                var relationshipItemType = viewsResult.getItemByIndex(0);
                relationshipItemType.apply(Constants.ActionDelete);
                relationshipItemType.getPropertyItem(Constants.PropertyRelatedId).apply(Constants.ActionDelete);
            }

            // New types are added only after their old views have been removed.
            typeQueue.Apply(itemObjectContext, Constants.ActionAdd);
            // Data auto migration is skipped when the content type is being deleted.
            if (inputDocument.getAction() != Constants.ActionDelete)
            {
                documentType.ApplyDataAutoMigration(_database, _requestState, _securityPermissions);
            }

            // The reply is the request item's XML, not the query result.
            outDom.LoadXml(inputDocument.dom.OuterXml);
        }

        /// <summary>
        /// Builds the whole nested get. With indent 2, the content type Item sits at 2 spaces, the
        /// linked_item_type tag at 4, and its ItemType at 6 with two child levels. The element
        /// query also sits at 6, inside Relationships at 4. The select list on the content type is
        /// limited to linked_item_type and locked_by_id.
        /// </summary>
        private static string GetDocumentTypeQuery(int indent, string id)
        {
            return new string(IndentChar, indent) +
                $"<Item type='{Constants.ItemTypeDocumentType}' id='{id}' action='get' select='{Constants.PropertyLinkedItemType},{Constants.PropertyLockedById}' >\n" +
                new string(IndentChar, indent + IndentSize) + string.Format(PropertyBegin, Constants.PropertyLinkedItemType) +
                GetItemTypeQuery(indent + IndentSize * 2, 2) + "\n" +
                new string(IndentChar, indent + IndentSize) + string.Format(PropertyEnd, Constants.PropertyLinkedItemType) +
                new string(IndentChar, indent + IndentSize) +  RelationshipsBegin +
                GetDocumentElementQuery(indent + IndentSize * 2) + "\n" +
                new string(IndentChar, indent + IndentSize) + RelationshipsEnd +
                new string(IndentChar, indent) + ItemEnd;
        }
        
        /// <summary>
        /// Selects basic ItemType fields; childLevelsToLoad decides which relationships are nested.
        /// </summary>
        private static string GetItemTypeQuery(int indent, int childLevelsToLoad)
        {
            return new string(IndentChar, indent) +
                $"<Item type='{Constants.ItemTypeItemType}' action='get' select='{Constants.PropertyName}, {Constants.PropertyLabel}, {Constants.PropertyLabelPlural}, {Constants.PropertyUseSourceAccess}, {Constants.PropertyEnforceDiscovery}, {Constants.PropertyIsRelationship}' >\n" +
                GetItemTypeRelationships(indent, childLevelsToLoad) +
                new string(IndentChar, indent) + ItemEnd;
        }

        /// <summary>
        /// With level 2, the top ItemType gets RelationshipType, Client Event and Item Action. The
        /// RelationshipType's related ItemType is built with level 1, so it gets Property, Can Add
        /// and Allowed Permission instead. This means those three are loaded for relationship
        /// ItemTypes, not for the top one. Level 0 returns no text, and any other level throws.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes")]
        private static string GetItemTypeRelationships(int indent, int childLevelsToLoad)
        {
            switch (childLevelsToLoad)
            {
                case 2:
                    return new string(IndentChar, indent + IndentSize) + RelationshipsBegin +
                        GetRelationshipTypeQuery(indent + IndentSize * 2, childLevelsToLoad - 1) + "\n" +
                        GetClientEventsQuery(indent + IndentSize * 2) + "\n" +
                        GetActionsQuery(indent + IndentSize * 2) + "\n" +
                        new string(IndentChar, indent + IndentSize) + RelationshipsEnd;
                case 1:
                    return new string(IndentChar, indent + IndentSize) + RelationshipsBegin +
                        GetPropertyQuery(indent + IndentSize*2) + "\n" +
                        GetCanAddQuery(indent + IndentSize*2) + "\n" +
                        GetAllowedPermissionQuery(indent + IndentSize*2) + "\n" +
                        new string(IndentChar, indent + IndentSize) + RelationshipsEnd;
                case 0:
                    return string.Empty;

            }
            throw new Exception("Cmf_SchemaDefinitionHandler method has been broken.");
        }
        
        /// <summary>
        /// Nests the related ItemType inside relationship_id at the level it is given.
        /// </summary>
        private static string GetRelationshipTypeQuery(int indent, int childLevelsToLoad)
        {
            return new string(IndentChar, indent) +
                $"<Item type='{Constants.ItemTypeRelationshipType}' action='get' select='{Constants.PropertySourceId}, {Constants.PropertyName}, {Constants.PropertyLabel}, {Constants.PropertyDescription}, {Constants.PropertyHideInAll}, {Constants.PropertyRelationshipId}' >\n" +
                new string(IndentChar, indent + IndentSize) + string.Format(PropertyBegin, Constants.PropertyRelationshipId) +
                GetItemTypeQuery(indent + IndentSize*2, childLevelsToLoad) + "\n" +
                new string(IndentChar, indent + IndentSize) + string.Format(PropertyEnd, Constants.PropertyRelationshipId) +
                new string(IndentChar, indent) +
                ItemEnd;
        }

        /// <summary>
        /// Leaf query with no nested items.
        /// </summary>
        private static string GetPropertyQuery(int indent)
        {
            return new string(IndentChar, indent) +
                   $"<Item type='{Constants.ItemTypeProperty}' action='get' select='{Constants.PropertySourceId}, {Constants.PropertyName}, {Constants.PropertyLabel}, {Constants.PropertyDataType}, {Constants.PropertyStoredLength}, {Constants.PropertyDataSource}, {Constants.PropertyIsRequired}' />";
        }

        /// <summary>
        /// Nests the Identity inside related_id.
        /// </summary>
        private static string GetCanAddQuery(int indent)
        {
            return new string(IndentChar, indent) +
                $"<Item type='{Constants.ItemTypeCanAdd}' action='get' select='{Constants.PropertySourceId}, {Constants.PropertyRelatedId}, {Constants.PropertyCanAdd}' >\n" +
                new string(IndentChar, indent + IndentSize) + string.Format(PropertyBegin, Constants.PropertyRelatedId) +
                GetIdentityQuery(indent + IndentSize*2) + "\n" +
                new string(IndentChar, indent + IndentSize) + string.Format(PropertyEnd, Constants.PropertyRelatedId) +
                new string(IndentChar, indent) +
                ItemEnd;
        }

        private static string GetIdentityQuery(int indent)
        {
            return new string(IndentChar, indent) +
                   $"<Item type='{Constants.ItemTypeIdentity}' action='get' select='{Constants.PropertySourceId}, {Constants.PropertyName}, {Constants.PropertyDescription}' />";
        }

        /// <summary>
        /// Nests the Permission inside related_id.
        /// </summary>
        private static string GetAllowedPermissionQuery(int indent)
        {
            return new string(IndentChar, indent) +
                $"<Item type='{Constants.ItemTypeAllowedPermission}' action='get' select='{Constants.PropertySourceId}, {Constants.PropertyRelatedId}, {Constants.PropertyIsDefault}' >\n" +
                new string(IndentChar, indent + IndentSize) + string.Format(PropertyBegin, Constants.PropertyRelatedId) +
                GetPermissionQuery(indent + IndentSize*2) + "\n" +
                new string(IndentChar, indent + IndentSize) + string.Format(PropertyEnd, Constants.PropertyRelatedId) +
                new string(IndentChar, indent) +
                ItemEnd;
        }

        /// <summary>
        /// Nests the Method inside related_id, selecting only its name.
        /// </summary>
        private static string GetClientEventsQuery(int indent)
        {
            return new string(IndentChar, indent) +
                $"<Item type='{Constants.ItemTypeClientEvent}' action='get' select='{Constants.PropertySourceId}, {Constants.PropertyRelatedId}, {Constants.PropertyClientEvent}' >\n" +
                new string(IndentChar, indent + IndentSize) + string.Format(PropertyBegin, Constants.PropertyRelatedId) +
                GetMethodQuery(indent + IndentSize*2) + "\n" +
                new string(IndentChar, indent + IndentSize) + string.Format(PropertyEnd, Constants.PropertyRelatedId) +
                new string(IndentChar, indent) +
                ItemEnd;
        }

        private static string GetActionsQuery(int indent)
        {
            return new string(IndentChar, indent) +
                   $"<Item type='{Constants.ItemTypeItemAction}' action='get' select='{Constants.PropertySourceId}, {Constants.PropertyRelatedId}' />";
        }

        private static string GetMethodQuery(int indent)
        {
            return new string(IndentChar, indent) +
                   $"<Item type='{Constants.ItemTypeMethod}' action='get' select='{Constants.PropertyName}' />";
        }

        private static string GetPermissionQuery(int indent)
        {
            return new string(IndentChar, indent) +
                   $"<Item type='{Constants.ItemTypePermission}' action='get' select='{Constants.PropertySourceId}, {Constants.PropertyName}' />";
        }

        /// <summary>
        /// Each element type brings its parent, generated type, default permission and sort order,
        /// plus its properties, bindings and allowed permissions as relationships.
        /// </summary>
        private static string GetDocumentElementQuery(int indent)
        {
            return new string(IndentChar, indent) +
                $"<Item type='{Constants.ItemTypeDocumentElementType}' action='get' select='{Constants.PropertySourceId}, {Constants.PropertyName}, {Constants.PropertyParent}, {Constants.PropertyGeneratedType}, {Constants.PropertyDefaultPermission}, {Constants.PropertySortOrder}' >\n" +
                new string(IndentChar, indent + IndentSize) + RelationshipsBegin +
                GetDocumentElementPropertyQuery(indent + IndentSize * 2) + "\n" +
                GetDocumentElementBindingQuery(indent + IndentSize * 2) + "\n" +
                GetElementAllowedPermissionQuery(indent + IndentSize*2) + "\n" +
                new string(IndentChar, indent + IndentSize) + RelationshipsEnd +
                new string(IndentChar, indent) + ItemEnd;
        }
        
        /// <summary>
        /// Each property brings its allowed permissions.
        /// </summary>
        private static string GetDocumentElementPropertyQuery(int indent)
        {
            return new string(IndentChar, indent) +
                $"<Item type='{Constants.ItemTypeDocumentElementPropertyType}' action='get' select='{Constants.PropertySourceId}, {Constants.PropertyDataType}, {Constants.PropertyDataLength}, {Constants.PropertyName}, {Constants.PropertyGeneratedType}, {Constants.PropertyDefaultPermission}' >\n" +
                new string(IndentChar, indent + IndentSize) + RelationshipsBegin +
                GetPropertyAllowedPermissionQuery(indent + IndentSize*2) + "\n" +
                new string(IndentChar, indent + IndentSize) + RelationshipsEnd +
                new string(IndentChar, indent) + ItemEnd;
        }

        /// <summary>
        /// Each binding brings its property bindings.
        /// </summary>
        private static string GetDocumentElementBindingQuery(int indent)
        {
            return new string(IndentChar, indent) +
                $"<Item type='{Constants.ItemTypeDocumentElementBindingType}' action='get' select='{Constants.PropertySourceId}, {Constants.PropertyTrackingMode}, {Constants.PropertySynchronizationDirection}, {Constants.PropertyNewRowMode}, {Constants.PropertyReferenceRequired}, {Constants.PropertyItemDeleteBehavior}, {Constants.PropertyReferenceType}' >\n" +
                new string(IndentChar, indent + IndentSize) + RelationshipsBegin +
                GetDocumentElementPropertyBindingQuery(indent + IndentSize * 2) + "\n" +
                new string(IndentChar, indent + IndentSize) + RelationshipsEnd +
                new string(IndentChar, indent) + ItemEnd;
        }
        
        /// <summary>
        /// Leaf query; the last three methods here return self-closing Items.
        /// </summary>
        private static string GetDocumentElementPropertyBindingQuery(int indent)
        {
            return new string(IndentChar, indent) +
                $"<Item type='{Constants.ItemTypeDocumentElementPropertyBindingType}' action='get' select='{Constants.PropertySourceId}, {Constants.PropertyReadOnly}, {Constants.PropertyReferenceTypePropertyId}, {Constants.PropertyProperty}' />";
        }

        private static string GetElementAllowedPermissionQuery(int indent)
        {
            return new string(IndentChar, indent) +
                   $"<Item type='{Constants.ItemTypeElementAllowedPermission}' action='get' select='{Constants.PropertySourceId}, {Constants.PropertyRelatedId}' />";
        }

        private static string GetPropertyAllowedPermissionQuery(int indent)
        {
            return new string(IndentChar, indent) +
                   $"<Item type='{Constants.ItemTypePropertyAllowedPermission}' action='get' select='{Constants.PropertySourceId}, {Constants.PropertyRelatedId}' />";
        }
    }
}
