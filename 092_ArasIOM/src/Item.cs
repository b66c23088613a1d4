/*
 * Wraps an AML XML document so callers can read and build items. Each Item pairs the document with
 * either one Item element (node) or a collection; single-item methods go through Node(), which
 * throws when node is null. Collection methods go through Items(), which yields node alone, else
 * the kept collection restricted to elements owned by dom, else the first non-empty match of
 * CollectionPaths. setPropertyItem and addRelationship import the given item's element into dom
 * and rebind that item to the copy, so later edits land in the shared request. Server calls build
 * a fresh request document and pass it to the connection through Call, which wraps the reply as a
 * new Item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Aras.IOM
{
    /// <summary>
    /// One AML Item element (node) in its document (dom), or, with node null, the collection of
    /// Items the document holds: a server reply (Envelope/Body/Result), an AML, a Result or a
    /// single Item document. A SOAP fault in the document makes the item an error.
    /// </summary>
    public class Item
    {
        /// <summary>
        /// Envelope and Body are matched by local name, so any prefix or SOAP namespace works,
        /// while Result must be in no namespace, as MakeResult writes it.
        /// </summary>
        public const string XPathResult = "/*[local-name()='Envelope']/*[local-name()='Body']/Result";
        public const string XPathResultItem = XPathResult + "/Item";
        public const string XPathFault = "/*[local-name()='Envelope']/*[local-name()='Body']/*[local-name()='Fault']";
        private const string I18nNamespace = "http://www.aras.com/I18N";
        /// <summary>
        /// FindItems tries these in order and keeps the first path with matches, so a reply's
        /// Result items win; "&lt;AML&gt;&lt;Item/&gt;&lt;Item/&gt;&lt;/AML&gt;" yields two items
        /// through "/AML/Item".
        /// </summary>
        private static readonly string[] CollectionPaths = { XPathResultItem, "/Result/Item", "/AML/Item", "/Item" };
        // The files attached to Item elements, uploaded to the vault when the item is applied.
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<XmlElement, string> AttachedFiles = new();

        public XmlDocument dom;
        public XmlElement node;
        private readonly IServerConnection _connection;
        // The Items of a collection that is a part of dom (relationships, an XPath's matches).
        private List<XmlElement> _collection;

        /// <summary>
        /// Starts as an empty AML element with no node, so the item is an empty collection (count
        /// 0) until loadAML or appendItem fills it.
        /// </summary>
        protected internal Item(IServerConnection connection)
        {
            _connection = connection;
            dom = new XmlDocument();
            dom.LoadXml("<AML/>");
        }

        /// <summary>A new item: its Item is the document's element, as a request's single Item is.</summary>
        internal Item(IServerConnection connection, string itemTypeName, string action)
        {
            _connection = connection;
            dom = new XmlDocument();
            node = (XmlElement)dom.AppendChild(dom.CreateElement("Item"));
            // getPropertyItem removes both marks to turn a fresh item into a reference to an
            // existing one; isNew() reads the first.
            node.SetAttribute("isNew", "1");
            node.SetAttribute("isTemp", "1");
            if (itemTypeName != null)
            {
                node.SetAttribute("type", itemTypeName);
            }
            if (action != null)
            {
                node.SetAttribute("action", action);
            }
        }

        internal Item(IServerConnection connection, XmlDocument document, XmlElement itemNode = null, List<XmlElement> collection = null)
        {
            _connection = connection;
            dom = document;
            node = itemNode;
            _collection = collection;
            // With no node or collection given, a document holding exactly one Item binds node to
            // it, so a one-item reply acts as a single item; zero or several stay a collection,
            // and a fault leaves node null.
            if (node == null && collection == null && !isError())
            {
                var items = Items();
                node = items.Count == 1 ? items[0] : null;
            }
        }

        internal static Item Call(IServerConnection connection, string action, XmlDocument inDom)
        {
            // With XmlResolver null, loading the reply into this document resolves no external
            // references.
            var outDom = new XmlDocument { XmlResolver = null };
            connection.CallAction(action, inDom, outDom);
            return new Item(connection, outDom);
        }

        internal static string MakeResult(string text)
        {
            var doc = new XmlDocument();
            doc.LoadXml("<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"" + ServerConnectionBase.SoapNamespace + "\"><SOAP-ENV:Body><Result/></SOAP-ENV:Body></SOAP-ENV:Envelope>");
            // Setting InnerText after loading keeps the text as escaped text, not markup: "a<b"
            // stays literal; null gives an empty Result.
            doc.SelectSingleNode(XPathResult).InnerText = text ?? string.Empty;
            return doc.OuterXml;
        }

        public Innovator getInnovator()
        {
            // A new Innovator on each call over the same connection; its constructor throws when
            // the connection is null.
            return new Innovator(_connection);
        }

        public Item newItem()
        {
            return new Item(_connection, null, null);
        }

        public Item newItem(string itemTypeName)
        {
            return new Item(_connection, itemTypeName, null);
        }

        public Item newItem(string itemTypeName, string action)
        {
            return new Item(_connection, itemTypeName, action);
        }

        public void loadAML(string aml)
        {
            // Reloads the same XmlDocument, so every Item sharing dom sees the new content; the
            // kept collection is cleared because its elements belong to the old content.
            dom.LoadXml(aml);
            _collection = null;
            var items = isError() ? new List<XmlElement>() : FindItems();
            node = items.Count == 1 ? items[0] : null;
        }

        #region Attributes

        public string getAttribute(string attributeName)
        {
            return getAttribute(attributeName, null);
        }

        public string getAttribute(string attributeName, string defaultValue)
        {
            // Returns defaultValue on a collection or fault instead of throwing, unlike the
            // setters, which go through Node().
            return node != null && node.HasAttribute(attributeName) ? node.GetAttribute(attributeName) : defaultValue;
        }

        public void setAttribute(string attributeName, string attributeValue)
        {
            Node().SetAttribute(attributeName, attributeValue);
        }

        public void removeAttribute(string attributeName)
        {
            Node().RemoveAttribute(attributeName);
        }

        public string getID()
        {
            var id = getAttribute("id");
            // Falls back to the id property when the attribute is missing or empty, as for items
            // that carry only an id element.
            return string.IsNullOrEmpty(id) ? getProperty("id") : id;
        }

        public void setID(string id)
        {
            setAttribute("id", id);
            // The id property is kept in step only when it already exists; none is added.
            if (node["id"] != null)
            {
                setProperty("id", id);
            }
        }

        public string getType()
        {
            return getAttribute("type");
        }

        public void setType(string itemTypeName)
        {
            setAttribute("type", itemTypeName);
        }

        public string getAction()
        {
            return getAttribute("action");
        }

        public void setAction(string action)
        {
            setAttribute("action", action);
        }

        #endregion

        #region Properties

        public string getProperty(string propertyName)
        {
            return getProperty(propertyName, null);
        }

        /// <summary>
        /// The property's text, or the id of the Item it holds; defaultValue when it is missing.
        /// </summary>
        public string getProperty(string propertyName, string defaultValue)
        {
            return PropertyValue(Property(propertyName, null), defaultValue);
        }

        public string getProperty(string propertyName, string defaultValue, string lang)
        {
            return PropertyValue(Property(propertyName, lang), defaultValue);
        }

        public void setProperty(string propertyName, string propertyValue)
        {
            setProperty(propertyName, propertyValue, null);
        }

        public void setProperty(string propertyName, string propertyValue, string lang)
        {
            var property = Property(propertyName, lang) ?? AddProperty(propertyName, lang);
            // IsEmpty clears any earlier content, a nested Item included; a null value leaves the
            // property as an empty element such as "<name />".
            property.IsEmpty = true;
            if (propertyValue != null)
            {
                property.InnerText = propertyValue;
            }
        }

        public void removeProperty(string propertyName)
        {
            var property = Property(propertyName, null);
            // Removes only the first property matched by qualified name; a missing one is ignored.
            property?.ParentNode.RemoveChild(property);
        }

        public Item getPropertyItem(string propertyName)
        {
            var property = Property(propertyName, null);
            if (property == null)
            {
                return null;
            }
            // A nested Item is returned bound to that element in this dom, so edits on it change
            // this item.
            if (property["Item"] is XmlElement itemNode)
            {
                return new Item(_connection, dom, itemNode);
            }
            // Otherwise builds a separate reference item: "<owned_by_id
            // type=\"Identity\">ABC</owned_by_id>" gives an Item of type Identity with id
            // attribute ABC, without the isNew and isTemp marks.
            var item = new Item(_connection, property.GetAttribute("type"), null);
            item.node.RemoveAttribute("isNew");
            item.node.RemoveAttribute("isTemp");
            item.setID(property.InnerText);
            return item;
        }

        public Item setPropertyItem(string propertyName, Item item)
        {
            var property = Property(propertyName, null) ?? AddProperty(propertyName, null);
            property.IsEmpty = true;
            // item.Node() throws when the given item is a collection or fault; ImportNode copies
            // the element deeply into this dom.
            var imported = (XmlElement)property.AppendChild(dom.ImportNode(item.Node(), true));
            // The item given is now the one in this item: what its callers add to it later joins this request.
            (item.dom, item.node) = (dom, imported);
            return new Item(_connection, dom, imported);
        }

        public string getPropertyAttribute(string propertyName, string attributeName)
        {
            return getPropertyAttribute(propertyName, attributeName, null);
        }

        public string getPropertyAttribute(string propertyName, string attributeName, string defaultValue)
        {
            var property = Property(propertyName, null);
            return property != null && property.HasAttribute(attributeName) ? property.GetAttribute(attributeName) : defaultValue;
        }

        public void setPropertyAttribute(string propertyName, string attributeName, string attributeValue)
        {
            (Property(propertyName, null) ?? AddProperty(propertyName, null)).SetAttribute(attributeName, attributeValue);
        }

        public void removePropertyAttribute(string propertyName, string attributeName)
        {
            // A missing property is ignored rather than created.
            Property(propertyName, null)?.RemoveAttribute(attributeName);
        }

        public void setPropertyCondition(string propertyName, string condition)
        {
            // Creates an empty property when absent, so a condition can be set before or without a
            // value.
            setPropertyAttribute(propertyName, "condition", condition);
        }

        #endregion

        public Item newOR()
        {
            return NewLogical("or");
        }

        public Item newAND()
        {
            return NewLogical("and");
        }

        public Item newNOT()
        {
            return NewLogical("not");
        }

        /// <summary>
        /// A logical element of the item's criteria; its properties are set through the item returned.
        /// </summary>
        private Item NewLogical(string name)
        {
            // The logical element is appended under the item's own node; Node() throws for a
            // collection.
            return new Item(_connection, dom, (XmlElement)Node().AppendChild(dom.CreateElement(name)));
        }

        #region Relationships

        /// <summary>The item joins this item's relationships: what is set on it after is sent with this item.</summary>
        public Item addRelationship(Item item)
        {
            // Relationships is created on first use; Node() has already thrown if node were null,
            // so the fallback can use node directly.
            var relationships = Node()["Relationships"] ?? (XmlElement)node.AppendChild(dom.CreateElement("Relationships"));
            var imported = (XmlElement)relationships.AppendChild(dom.ImportNode(item.Node(), true));
            (item.dom, item.node) = (dom, imported);
            return new Item(_connection, dom, imported);
        }

        public Item getRelationships()
        {
            return getRelationships(null);
        }

        /// <summary>
        /// The item's relationships, of one type when a name is given, as a collection that is a
        /// part of this item's dom.
        /// </summary>
        public Item getRelationships(string itemTypeName)
        {
            // Only direct Item children count and the type is compared exactly; with no
            // Relationships element the result is an empty collection, and even one match stays a
            // collection.
            var relationships = Node()["Relationships"]?.ChildNodes.OfType<XmlElement>()
                .Where(e => e.LocalName == "Item" && (itemTypeName == null || e.GetAttribute("type") == itemTypeName))
                .ToList() ?? new List<XmlElement>();
            return new Item(_connection, dom, null, relationships);
        }

        public void removeRelationship(Item item)
        {
            // Same matches by reference or by equal non-empty id, so a copy of the relationship
            // also finds it; only the first match is removed, and none is a no-op.
            var relationship = Node()["Relationships"]?.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => Same(e, item.node));
            relationship?.ParentNode.RemoveChild(relationship);
        }

        public Item getRelatedItem()
        {
            // Only an Item nested in related_id is returned; a related_id holding just an id text
            // gives null, which getRelatedItemID still reads.
            var related = Node()["related_id"]?["Item"];
            return related == null ? null : new Item(_connection, dom, related);
        }

        public string getRelatedItemID()
        {
            return getProperty("related_id");
        }

        #endregion

        #region Collection

        public bool isNew()
        {
            return getAttribute("isNew") == "1";
        }

        /// <summary>Makes the item the collection of these Items (of another document, as an answer's).</summary>
        public XmlNodeList nodeList
        {
            set
            {
                // Null gives an empty collection; dom switches to the first element's document so
                // that Items(), which keeps only elements owned by dom, still returns them; an
                // empty list keeps the old dom.
                _collection = value?.OfType<XmlElement>().ToList() ?? new List<XmlElement>();
                dom = _collection.FirstOrDefault()?.OwnerDocument ?? dom;
                node = null;
            }
        }

        public bool isCollection()
        {
            // A single item is not a collection, and neither is a fault.
            return node == null && !isError();
        }

        public int getItemCount()
        {
            // -1 for a fault tells it apart from an empty result (0).
            return isError() ? -1 : Items().Count;
        }

        public Item getItemByIndex(int index)
        {
            // Items() is rebuilt on each call, so the index is checked against the current
            // content.
            var items = Items();
            if (index < 0 || index >= items.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }
            return new Item(_connection, dom, items[index]);
        }

        public Item getItemsByXPath(string xpath)
        {
            // Searches from the item's node when it has one, else the whole document; non-Item
            // matches are dropped, one match gives a single item, zero or several a collection.
            var matches = (node ?? (XmlNode)dom).SelectNodes(xpath).OfType<XmlElement>().Where(e => e.LocalName == "Item").ToList();
            return matches.Count == 1 ? new Item(_connection, dom, matches[0]) : new Item(_connection, dom, null, matches);
        }

        /// <summary>
        /// Adds a copy of the item's Items after this item's own; a single item becomes a
        /// collection of both.
        /// </summary>
        public void appendItem(Item item)
        {
            var items = Items();
            // Appends beside the last existing Item, else into Result or the root element; a new
            // item's Item is the document element itself, so its parent is dom.
            var parent = items.Count > 0 ? items[items.Count - 1].ParentNode : (dom.SelectSingleNode(XPathResult) ?? dom.DocumentElement);
            if (parent == dom)
            {
                // A single new item becomes a collection in an AML element.
                var aml = dom.CreateElement("AML");
                // ReplaceChild returns the old Item element, which is moved into the new AML
                // element; that AML element becomes the parent, so the old item's element keeps
                // its identity.
                parent = aml.AppendChild(dom.ReplaceChild(aml, dom.DocumentElement)).ParentNode;
            }
            foreach (var other in item.Items())
            {
                // Copies are appended, so later edits to the given item are not reflected here.
                items.Add((XmlElement)parent.AppendChild(dom.ImportNode(other, true)));
            }
            _collection = items;
            node = null;
        }

        public void removeItem(Item item)
        {
            var items = Items();
            // Matched by reference or equal non-empty id, then removed from both the document and
            // the kept collection; a missing item changes nothing.
            var found = items.FirstOrDefault(e => Same(e, item.node));
            if (found == null)
            {
                return;
            }
            found.ParentNode.RemoveChild(found);
            items.Remove(found);
            _collection = items;
            node = null;
        }

        #endregion

        #region Errors

        public bool isError()
        {
            // Looks at the whole document, so any Item sharing a document with a fault, a sub-item
            // included, counts as an error.
            return dom.SelectSingleNode(XPathFault) != null;
        }

        /// <summary>
        /// True when no Item is held, or when the fault is the server's "no items found" (code 0).
        /// </summary>
        public bool isEmpty()
        {
            // A fault counts as empty only when its faultcode is exactly "0"; other faults are not
            // empty.
            return isError() ? getErrorCode() == "0" : Items().Count == 0;
        }

        public string getErrorCode()
        {
            // An empty string, never null, when there is no fault or no faultcode.
            return dom.SelectSingleNode(XPathFault + "/faultcode")?.InnerText ?? string.Empty;
        }

        public string getErrorString()
        {
            return dom.SelectSingleNode(XPathFault + "/faultstring")?.InnerText ?? string.Empty;
        }

        /// <summary>The item's AML (its Item element); the whole document when it is no single item (a fault, a collection).</summary>
        public override string ToString()
        {
            return node?.OuterXml ?? dom.OuterXml;
        }

        public string getErrorDetail()
        {
            return dom.SelectSingleNode(XPathFault + "/detail")?.InnerText ?? string.Empty;
        }

        public string getResult()
        {
            // The text of the whole Result, the text of all its items concatenated; empty for a
            // document with no Result, such as a built item.
            return dom.SelectSingleNode(XPathResult)?.InnerText ?? string.Empty;
        }

        #endregion

        #region Server calls

        /// <summary>
        /// Sends the item (or all Items of the collection) as AML; the reply is a new item. When
        /// files are attached to any of the Items, the AML goes to the vault with the files.
        /// </summary>
        public Item apply()
        {
            var inDom = new XmlDocument();
            // The request always wraps the Items in AML, even for one item; ImportNode copies
            // them, so this item's dom is left as it is.
            var aml = inDom.AppendChild(inDom.CreateElement("AML"));
            var files = new Dictionary<string, string>();
            foreach (var item in Items())
            {
                // descendant-or-self includes nested Items such as relationships and property
                // items, so their files are sent too.
                foreach (var element in item.SelectNodes("descendant-or-self::Item").OfType<XmlElement>())
                {
                    if (AttachedFiles.TryGetValue(element, out var path))
                    {
                        // Keyed by each element's id attribute; two elements with the same id keep
                        // the later path.
                        files[element.GetAttribute("id")] = path;
                    }
                }
                aml.AppendChild(inDom.ImportNode(item, true));
            }
            // The cast throws when the connection is not a ServerConnectionBase.
            return files.Count == 0 ? Call(_connection, "ApplyAML", inDom) : ((ServerConnectionBase)_connection).ApplyWithFiles(inDom, files);
        }

        /// <summary>
        /// Attaches a local file to this File item, which gets an id if it has none; apply uploads it.
        /// </summary>
        public void attachPhysicalFile(string filePath)
        {
            // Only the id attribute is checked; getNewID gives a 32-character upper-case hex id.
            if (string.IsNullOrEmpty(getAttribute("id")))
            {
                setID(getInnovator().getNewID());
            }
            // Keyed by the element object itself: a copy imported into another document does not
            // carry the file, and a second call replaces the path.
            AttachedFiles.AddOrUpdate(Node(), filePath);
        }

        public Item apply(string action)
        {
            // The action stays set on the item after the call.
            setAction(action);
            return apply();
        }

        /// <summary>
        /// Runs a server method on this item: the item goes with the method's name as its action.
        /// </summary>
        public Item applyMethod(string methodName, string body)
        {
            var inDom = new XmlDocument();
            // The request holds only a Method Item with body parsed as its inner XML (null gives
            // none); no part of this item's AML is read.
            inDom.LoadXml("<Item type=\"Method\"/>");
            inDom.DocumentElement.SetAttribute("action", methodName);
            inDom.DocumentElement.InnerXml = body ?? string.Empty;
            return Call(_connection, "ApplyMethod", inDom);
        }

        public Item promote(string state, string comments)
        {
            var inDom = new XmlDocument();
            inDom.LoadXml("<Item action=\"promoteItem\"><state/><comments/></Item>");
            inDom.DocumentElement.SetAttribute("type", getType());
            inDom.DocumentElement.SetAttribute("id", getID());
            // InnerText escapes the state and comments; type and id come from this item, the id
            // falling back to its id property.
            inDom.DocumentElement["state"].InnerText = state ?? string.Empty;
            inDom.DocumentElement["comments"].InnerText = comments ?? string.Empty;
            return Call(_connection, "ApplyItem", inDom);
        }

        public Item lockItem()
        {
            return SendLockAction("lock");
        }

        public Item unlockItem()
        {
            return SendLockAction("unlock");
        }

        /// <summary>
        /// Asks the server who holds the item's lock: 0 nobody, 1 the current user, 2 another user,
        /// -1 when the reply is an error.
        /// </summary>
        public int fetchLockStatus()
        {
            var result = SendLockAction("get");
            // An error reply gives -1 before locked_by_id is read.
            return result.isError() ? -1 : LockStatus(result.getProperty("locked_by_id"));
        }

        /// <summary>
        /// The lock status from the item's own locked_by_id, as fetchLockStatus gives it.
        /// </summary>
        public int getLockStatus()
        {
            return LockStatus(getProperty("locked_by_id"));
        }

        private int LockStatus(string lockedById)
        {
            if (string.IsNullOrEmpty(lockedById))
            {
                return 0;
            }
            // Compared without case against the connection's user id; when that id is null, as
            // HttpServerConnection's is before Login, any holder counts as another user.
            return string.Equals(lockedById, _connection.getUserID(), StringComparison.OrdinalIgnoreCase) ? 1 : 2;
        }

        private Item SendLockAction(string action)
        {
            // A lock or unlock answers the whole item (callers read its properties), the lock status only its holder.
            var inDom = new XmlDocument();
            inDom.LoadXml(action == "get" ? "<Item select=\"locked_by_id\"/>" : "<Item/>");
            inDom.DocumentElement.SetAttribute("type", getType());
            inDom.DocumentElement.SetAttribute("id", getID());
            inDom.DocumentElement.SetAttribute("action", action);
            return Call(_connection, "ApplyItem", inDom);
        }

        #endregion

        private XmlElement Node()
        {
            return node ?? throw new InvalidOperationException("The item is a collection or an error, not a single item.");
        }

        private List<XmlElement> Items()
        {
            if (node != null)
            {
                // A new list on each call, so callers may change it; it only becomes state when
                // assigned to _collection.
                return new List<XmlElement> { node };
            }
            // Kept elements owned by another document are skipped; elements merely detached from
            // their parent still pass.
            return _collection != null ? new List<XmlElement>(_collection.Where(e => e.OwnerDocument == dom)) : FindItems();
        }

        private List<XmlElement> FindItems()
        {
            foreach (var path in CollectionPaths)
            {
                var items = dom.SelectNodes(path).OfType<XmlElement>().ToList();
                if (items.Count > 0)
                {
                    return items;
                }
            }
            return new List<XmlElement>();
        }

        private static bool Same(XmlElement element, XmlElement other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(element, other))
            {
                return true;
            }
            var id = other.GetAttribute("id");
            // Two items without an id attribute match only when they are the same element.
            return id.Length > 0 && element.GetAttribute("id") == id;
        }

        private XmlElement Property(string propertyName, string lang)
        {
            // A fault yields no property instead of throwing; a collection still throws through
            // Node().
            foreach (var child in isError() ? Enumerable.Empty<XmlElement>() : Node().ChildNodes.OfType<XmlElement>())
            {
                // Without lang the qualified name must match, so "i18n:name" is not "name"; with
                // lang the prefix is ignored and xml:lang must equal it.
                bool match = lang == null
                    ? child.Name == propertyName
                    : child.LocalName == propertyName && child.GetAttribute("xml:lang") == lang;
                if (match)
                {
                    return child;
                }
            }
            return null;
        }

        private XmlElement AddProperty(string propertyName, string lang)
        {
            if (lang == null)
            {
                return (XmlElement)Node().AppendChild(dom.CreateElement(propertyName));
            }
            // A language-bound property lives in the I18N namespace under the i18n prefix, as the
            // lang lookup expects.
            var property = (XmlElement)Node().AppendChild(dom.CreateElement("i18n", propertyName, I18nNamespace));
            property.SetAttribute("xml:lang", lang);
            return property;
        }

        private static string PropertyValue(XmlElement property, string defaultValue)
        {
            if (property == null)
            {
                return defaultValue;
            }
            // A property holding an Item answers that Item's id: "<related_id><Item
            // id=\"X\"/></related_id>" gives "X".
            return property["Item"] is XmlElement item ? item.GetAttribute("id") : property.InnerText;
        }
    }
}
