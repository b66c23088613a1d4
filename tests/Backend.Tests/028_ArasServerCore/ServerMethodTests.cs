/*
 * Stores server methods directly as METHOD rows through GetItemTests.Insert and links some to the
 * Part item type as SERVER_EVENT rows. Requests then check that the server finds and runs them: by
 * name as an item action, through the ApplyMethod SOAP action, as a named internal class, through
 * CompileMethod, and as onBeforeAdd, onBeforeGet and onAfterGet events. Each test starts its own
 * host with only the framework licence and sends its requests without naming a user, so they run
 * as the host's default user.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Aras.Server.Core;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.ArasServerCore
{
    /// <summary>Server methods and the item types' server events, as a user's requests run them.</summary>
    [Collection(nameof(InnovatorServerHost))]
    public class ServerMethodTests
    {
        /// <summary>
        /// Identity id that SignInTests finds in an added user's identity list; as the default
        /// execution right, it lets any such user run the method.
        /// </summary>
        private const string World = "A73B655731924CD0B027E4F4D5FCC0A9";
        private const string PartType = "0F6DEEDFCD199E4935060C92FE7AE12C";

        /// <summary>
        /// Writes the method straight into its table, bypassing AML. The id doubles as CONFIG_ID,
        /// and IS_CURRENT 1 with GENERATION 1 makes the row the current first version. A type of C#
        /// means METHOD_CODE is C# source, while Internal means it names a class.
        /// </summary>
        internal static void AddMethod(InnovatorServerHost server, string id, string name, string code, string type = "C#", string allowedTo = World)
        {
            GetItemTests.Insert(server, "METHOD", ("ID", id), ("CONFIG_ID", id), ("NAME", name), ("KEYED_NAME", name), ("METHOD_TYPE", type), ("METHOD_CODE", code),
                ("EXECUTION_ALLOWED_TO", allowedTo), ("IS_CURRENT", "1"), ("GENERATION", "1"));
        }

        /// <summary>
        /// Names no user, so each request runs as the host's default user.
        /// </summary>
        private static Task<XmlDocument> Apply(InnovatorServerHost server, string aml) => server.SendSoapAsync("ApplyAML", "<AML>" + aml + "</AML>");

        [Fact]
        public async Task AStoredCSharpMethod_RunsByItsNameAsTheItemsAction_AndAsTheSoapActionApplyMethod_WithTheRequestsItemAsThis()
        {
            using var server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);
            // The body reads the name property of the request's item through this, and the user id
            // through its Innovator.
            AddMethod(server, "F0000000000000000000000000000001", "Greet",
                "Innovator inn = this.getInnovator();\nreturn inn.newResult(\"Hello \" + this.getProperty(\"name\") + \" from \" + inn.getUserID());");

            // An action that is no built-in action on a Part is looked up as the method named
            // Greet, so the reply is "Hello World from" and the user id.
            var byAction = await Apply(server, "<Item type='Part' action='Greet'><name>World</name></Item>");
            // Here the method runs through the ApplyMethod SOAP action, with the sent Method item
            // as this.
            var byApplyMethod = await server.SendSoapAsync("ApplyMethod", "<Item type='Method' action='Greet'><name>Moon</name></Item>");

            // The id is whatever getUserID answers for the default user; both replies must carry
            // the same one.
            Assert.Equal("Hello World from D68C7DF86C60B72BC4B739644881A3B6", byAction.SelectSingleNode("//Result")?.InnerText);
            Assert.Equal("Hello Moon from D68C7DF86C60B72BC4B739644881A3B6", byApplyMethod.SelectSingleNode("//Result")?.InnerText);
        }

        [Fact]
        public async Task CompileMethod_AnswersTheCompilerErrorsOfTheCode_ByTheLinesOfTheMethod()
        {
            using var server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);

            var broken = await server.SendSoapAsync("CompileMethod", "<Item type='Method'><name>Check</name><method_type>C#</method_type><method_code>var a = 1;\nreturn undefinedName;</method_code></Item>");
            // Code that compiles answers a Result and no fault.
            var sound = await server.SendSoapAsync("CompileMethod", "<Item type='Method'><name>Check</name><method_type>C#</method_type><method_code>return null;</method_code></Item>");

            Assert.Contains("Line 2: CS0103", broken.SelectSingleNode("//faultstring")?.InnerText);
            Assert.Null(sound.SelectSingleNode("//faultstring"));
            Assert.NotNull(sound.SelectSingleNode("//Result"));
        }

        [Fact]
        public async Task AMethodNamingAnInternalMethodClass_RunsThatClass()
        {
            using var server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);
            // For the Internal type, METHOD_CODE is a type name and an assembly name separated by
            // a comma.
            AddMethod(server, "F0000000000000000000000000000002", "MainWindowInfo", "Aras.Server.Core.GetArasMainWindowInfo,Aras.Server.Core", "Internal");

            // The query_type property selects what the class answers, here an element named
            // GetServerVersionResult.
            var answer = await Apply(server, "<Item type='Method' action='MainWindowInfo'><query_type>GetServerVersion</query_type></Item>");

            Assert.NotNull(answer.SelectSingleNode("//Result/GetServerVersionResult"));
        }

        [Fact]
        public async Task TheItemTypesOnBeforeAddMethod_ChangesTheItemAdded()
        {
            using var server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);
            // Event code reaches the request's item as item; for item_number P-500 it sets the
            // name to "Named P-500" before the row is stored.
            AddMethod(server, "F0000000000000000000000000000005", "PartNamed", "item.setProperty(\"name\", \"Named \" + item.getProperty(\"item_number\")); return null;");
            // SOURCE_ID ties the event to the Part item type and RELATED_ID to the method;
            // SORT_ORDER orders events of the same type.
            GetItemTests.Insert(server, "SERVER_EVENT", ("ID", "F1000000000000000000000000000005"), ("SOURCE_ID", PartType), ("RELATED_ID", "F0000000000000000000000000000005"), ("SERVER_EVENT", "onBeforeAdd"), ("SORT_ORDER", "1"));

            // A fixed id lets the following get fetch exactly this part.
            var added = await Apply(server, "<Item type='Part' action='add' id='A0000000000000000000000000000005'><item_number>P-500</item_number></Item>");
            var part = await Apply(server, "<Item type='Part' action='get' id='A0000000000000000000000000000005' select='name'/>");

            Assert.Null(added.SelectSingleNode("//faultstring"));
            Assert.Equal("Named P-500", part.SelectSingleNode("//Result/Item/name")?.InnerText);
        }

        [Fact]
        public async Task TheItemTypesOnBeforeGetAndOnAfterGetMethods_ChangeWhatAGetAnswers_UnlessServerEventsAreOff()
        {
            using var server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);
            // Two parts, P-100 Wheel and P-200 Axle, are inserted directly with a permission id so
            // the default user can get them.
            foreach (var (id, number, name) in new[] { ("A0000000000000000000000000000001", "P-100", "Wheel"), ("A0000000000000000000000000000002", "P-200", "Axle") })
            {
                GetItemTests.Insert(server, "PART", ("ID", id), ("CONFIG_ID", id), ("ITEM_NUMBER", number), ("NAME", name), ("KEYED_NAME", number), ("PERMISSION_ID", "5DCBFD23621BF68173B5FCFD4D04727C"));
            }

            // As onBeforeGet, this sets name Axle on the request item, turning the get into a
            // query for parts named Axle.
            AddMethod(server, "F0000000000000000000000000000003", "PartOnlyAxles", "item.setProperty(\"name\", \"Axle\"); return null;");
            // As onAfterGet, this sets description on the returned item from its item_number,
            // giving "checked P-200".
            AddMethod(server, "F0000000000000000000000000000004", "PartChecked", "item.setProperty(\"description\", \"checked \" + item.getProperty(\"item_number\")); return null;");
            GetItemTests.Insert(server, "SERVER_EVENT", ("ID", "F1000000000000000000000000000003"), ("SOURCE_ID", PartType), ("RELATED_ID", "F0000000000000000000000000000003"), ("SERVER_EVENT", "onBeforeGet"), ("SORT_ORDER", "1"));
            // SORT_ORDER 2 places this event after the onBeforeGet one.
            GetItemTests.Insert(server, "SERVER_EVENT", ("ID", "F1000000000000000000000000000004"), ("SOURCE_ID", PartType), ("RELATED_ID", "F0000000000000000000000000000004"), ("SERVER_EVENT", "onAfterGet"), ("SORT_ORDER", "2"));

            // Only item_number is selected, so a description on the result can come only from the
            // onAfterGet method.
            var withEvents = (await Apply(server, "<Item type='Part' action='get' select='item_number'/>")).SelectNodes("//Result/Item").Cast<XmlElement>().ToArray();
            // serverEvents='0' skips both methods, so both parts come back and neither has a
            // description.
            var withoutEvents = (await Apply(server, "<Item type='Part' action='get' select='item_number' serverEvents='0'/>")).SelectNodes("//Result/Item").Cast<XmlElement>().ToArray();

            var axle = Assert.Single(withEvents);
            Assert.Equal(("P-200", "checked P-200"), (axle.SelectSingleNode("item_number")?.InnerText, axle.SelectSingleNode("description")?.InnerText));
            Assert.Equal(2, withoutEvents.Length);
            Assert.All(withoutEvents, part => Assert.Null(part.SelectSingleNode("description")));
        }
    }
}
