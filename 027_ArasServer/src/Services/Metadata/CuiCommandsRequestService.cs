/*
 * Collects the client UI presentation commands for the js client and returns them as a flat SOAP
 * result list. GetCuiCommands sends one AML request through ISoapActionProcessor, which returns
 * commands from both global presentation configs and item-type presentation configs. It first maps
 * each PresentationCommand id to the item type names whose configs contain it. It then copies each
 * distinct command's related item into a new document once per mapped name, adding location,
 * command alias and item type child elements.
 */
using Aras.IOM;
using Aras.Server.Core;
using System;
using System.Collections.Generic;
using System.Xml;

namespace Aras.Server.Services.Metadata
{
    internal class CuiCommandsRequestService : ICuiCommandsRequestService
    {
        private readonly ISoapActionProcessor _soapActionProcessor;
        /// <summary>
        /// Matches PresentationCommand relationships under either a related_id or a presentation_id
        /// item of any result item. This picks up commands from both kinds of configuration in the
        /// response.
        /// </summary>
        private readonly string presentationCommandXPath = FormattableString.Invariant($"{Item.XPathResultItem}/*[self::related_id or self:: presentation_id]/Item/Relationships/Item[@type='PresentationCommand']");

        public CuiCommandsRequestService(ISoapActionProcessor soapActionProcessor)
        {
            _soapActionProcessor = soapActionProcessor;
        }

        public XmlDocument GetCuiCommands()
        {
            var requestDom = BaseXml.CreateNewXMLDocument();
            requestDom.LoadXml(BuildRequestDom());

            // The request goes through the full SOAP action pipeline, including its transaction
            // handling, as an applyaml action.
            var responseDom = _soapActionProcessor.ProcessSoapAction("applyaml", requestDom);

            var sourceCommandsGroups = responseDom.SelectNodes(this.presentationCommandXPath);
            var itGlobalConfigNodes = responseDom.SelectNodes(FormattableString.Invariant($"{Item.XPathResultItem}[@type='ITPresentationConfiguration']"));
            Dictionary<string, List<string>> idToItListDictionary = new Dictionary<string, List<string>>();

            // Builds the map from command id to item type names. A command listed in several item
            // type configs collects one name per occurrence, in response order.
            foreach (XmlNode node in itGlobalConfigNodes)
            {
                var sourceCommandsNodes = node.SelectNodes("related_id/Item/Relationships/Item[@type='PresentationCommand']");
                foreach (XmlNode nextNode in sourceCommandsNodes)
                {
                    var key = nextNode.Attributes["id"].Value;
                    // The name comes from the config's source_id item, so every command under the
                    // same config gets the same name.
                    var itNameNode = node.SelectSingleNode("source_id/Item/name").InnerText;
                    if (idToItListDictionary.TryGetValue(key, out List<string> itNameList))
                    {
                        itNameList.Add(itNameNode);
                    }
                    else
                    {
                        var newList = new List<string>() { itNameNode };
                        idToItListDictionary.Add(key, newList);
                    }
                }
            }

            var destinationDocument = BaseXml.CreateNewXMLDocument();
            var container = Soap.MakeBordersImplementation(destinationDocument);

            var importedIds = new List<string>();
            foreach (XmlNode presentationNode in sourceCommandsGroups)
            {
                var location = presentationNode.SelectSingleNode("location/Item/name")?.InnerText;
                var commandAlias = presentationNode.SelectSingleNode("command_alias/Item/name")?.InnerText;
                var source = presentationNode.SelectSingleNode("related_id/Item");
                var sourceId = presentationNode.Attributes["id"].Value;
                // Commands are deduplicated by relationship id, so location and alias come from
                // the first occurrence in sourceCommandsGroups.
                if (importedIds.IndexOf(sourceId) == -1)
                {
                    importedIds.Add(sourceId);
                    if (idToItListDictionary.TryGetValue(sourceId, out var itList))
                    {
                        // Emits one copy per listed item type name. A command mapped to Part and
                        // Document yields two command items that differ only in their itemtype
                        // child.
                        for (int i = 0; i < itList.Count; i++)
                        {
                            XmlNode command = container.AppendChild(destinationDocument.ImportNode(source, true));
                            FillImportedCommandNode(command, location, commandAlias, itList[i]);
                        }
                    }
                    else
                    {
                        // A command with no item type mapping is emitted once, without an itemtype
                        // child.
                        XmlNode command = container.AppendChild(destinationDocument.ImportNode(source, true));
                        FillImportedCommandNode(command, location, commandAlias, null);
                    }
                }
            }

            return destinationDocument;
        }

        private static void FillImportedCommandNode(XmlNode importedCommandNode, string location, string commandAlias, string itemTypeName)
        {
            AppendNodeWithContentContent(importedCommandNode, "location", location);
            AppendNodeWithContentContent(importedCommandNode, "command_alias", commandAlias);
            AppendNodeWithContentContent(importedCommandNode, "itemtype", itemTypeName);
        }

        private static void AppendNodeWithContentContent(XmlNode target, string name, string value)
        {
            // Null or empty values add no element, so a command without a location, alias or item
            // type simply lacks that child.
            if (!string.IsNullOrEmpty(value))
            {
                var node = target.OwnerDocument.CreateElement(name);
                node.InnerText = value;
                target.AppendChild(node);
            }
        }

        private static string BuildRequestDom()
        {
            const string presentationCommandsRequest = @"
				<Item type='PresentationConfiguration' action='get' select='id'>
					<Relationships>
						<Item type='PresentationCommand' action='get' select='related_id(name,execute_handler,can_execute),location(name),command_alias(name)' />
					</Relationships>
				</Item>";

            return FormattableString.Invariant($@"
				<AML>
					<Item type='GlobalPresentationConfig' action='get' select='client,presentation_id'>
						<client>js</client>
						<presentation_id>
							{presentationCommandsRequest}
						</presentation_id>
					</Item>
					<Item type='ITPresentationConfiguration' action='get' select='source_id(name),related_id'>
						<related_id>
							{presentationCommandsRequest}
						</related_id>
					</Item>
				</AML>
			");
        }
    }
}
