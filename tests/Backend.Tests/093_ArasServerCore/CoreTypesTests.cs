/*
 * Unit tests for server core types that need no server. They cover choosing a lifecycle map by
 * classification, the float behaviour of lifecycle states, writing a structure tree as nested Item
 * XML, and filling a URL pattern from server variables.
 */
using System.Xml;
using Aras.Server.Core;
using Xunit;

namespace Backend.Tests.ServerCore
{
    public class CoreTypesTests
    {
        [Fact]
        public void LifeCycleMapIds_PickClassificationMapElseDefault()
        {
            var maps = new LifeCycleMapIdList();
            // An empty classification key registers the default map.
            maps.Add("", "DEFAULT");
            maps.Add("Mechanical", "MECH");

            // Lookup ignores case, so "mechanical" finds the map added as "Mechanical".
            Assert.Equal(new[] { "MECH" }, maps.Items("mechanical"));
            // An unknown classification and a null one both fall back to the default. With no
            // default registered, the result is empty.
            Assert.Equal(new[] { "DEFAULT" }, maps.Items("Electrical"));
            Assert.Equal(new[] { "DEFAULT" }, maps.Items(null));
            Assert.Empty(new LifeCycleMapIdList().Items("Electrical"));
        }

        [Theory]
        [InlineData("float", true)]
        [InlineData("hard_float", true)]
        [InlineData("fixed", false)]
        [InlineData(null, false)]
        public void LifeCycleState_FloatsRelatedItemsOnlyForFloatBehavior(string behavior, bool floats)
        {
            // Only the behavior argument varies: "float" and "hard_float" float, while "fixed" and
            // null do not.
            var state = new LifeCycleStateInfo("S", "M", "Released", "Released", true, true, null, behavior, null, null, false);
            Assert.Equal(floats, state.DoFloatToTheLatestVersion);
        }

        private sealed class Node : StructureItemBase
        {
            /// <summary>
            /// Create returns a new Node, so any copy the base class makes keeps the same type.
            /// </summary>
            public override StructureItemBase Create() => new Node();
        }

        [Fact]
        public void StructureItem_WritesTreeAsNestedItems()
        {
            // The ampersand in KeyedName checks that it is escaped in the XML output.
            var root = new Node { Id = "R", ItemTypeName = "Part", KeyedName = "A&B", MajorRev = "A", Generation = "1", Loaded = true };
            var child = new Node { Id = "C", ItemTypeName = "Document", KeyedName = "Doc", MajorRev = "B", Generation = "2" };
            root.Nodes.Add(child);
            child.Nodes.Add(new Node { Id = "G", ItemTypeName = "Part" });

            var doc = new XmlDocument();
            // LoadXml succeeds only if the ampersand was written as an entity.
            doc.LoadXml(root.ToString(true));

            // keyed_name is built as type, keyed name and "major rev.generation", separated by " -
            // ", which gives "Part - A&B - A.1".
            Assert.Equal("Part - A&B - A.1", doc.DocumentElement.GetAttribute("keyed_name"));
            Assert.Equal("1", doc.DocumentElement.GetAttribute("loaded"));
            var childNode = (XmlElement)doc.SelectSingleNode("/Item/relatedItems/Item");
            Assert.Equal("C", childNode.GetAttribute("id"));
            // The loaded attribute is written only for nodes whose Loaded is true.
            Assert.False(childNode.HasAttribute("loaded"));
            Assert.NotNull(doc.SelectSingleNode("/Item/relatedItems/Item/relatedItems/Item[@id='G']"));
            // With false, the child nodes are left out and no relatedItems element is written.
            Assert.Null(new XmlDocument { InnerXml = root.ToString(false) }.SelectSingleNode("/Item/relatedItems"));
        }

        [Theory]
        [InlineData("/Server/InnovatorServer.aspx", "http://host/Server|http://host/vault/VaultServer.aspx")]
        [InlineData("/A/Server/InnovatorServer.aspx", "http://host/A/Server|http://host/A/vault/VaultServer.aspx")]
        public void UrlPattern_JoinsTheServerPathAndFolderWithTheirSlashes(string scriptName, string urls)
        {
            // Port 80 with HTTPS off means a plain http prefix and no port in the result.
            var values = new System.Collections.Specialized.NameValueCollection
            {
                ["SCRIPT_NAME"] = scriptName, ["URL"] = scriptName, ["SERVER_NAME"] = "host", ["HTTP_HOST"] = "host",
                ["SERVER_PORT"] = "80", ["SERVER_PORT_SECURE"] = "0", ["HTTPS"] = "off",
            };

            Assert.Equal(urls, CoreCommonUtilities.TransformUrlPatternToUrl(
                "$[HTTP_PREFIX_SERVER]$[HTTP_HOST_SERVER]$[HTTP_PORT_SERVER]$[HTTP_PATH_SERVER]$[HTTP_FOLDER_SERVER]|$[HTTP_PREFIX_SERVER]$[HTTP_HOST_SERVER]$[HTTP_PORT_SERVER]$[HTTP_PATH_SERVER]/vault/VaultServer.aspx", values, null));
        }
    }
}
