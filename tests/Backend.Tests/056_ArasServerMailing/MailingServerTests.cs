/*
 * Checks the EmailItem action end to end on a running server host whose email_debug_option is
 * "file", so the mail is written to a text file instead of being sent. The test gives the Admin
 * user an e-mail address, sends EmailItem for the Administrator identity with a uniquely named
 * subject, and expects the reply "Ok.". It then looks for exactly one recent .txt file in the temp
 * folder that contains the subject, deletes it, and checks the recipient line.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Backend.Tests.ArasServerCore;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.Mailing
{
    /// <summary>The mailing as its users reach it: the item action EmailItem, mails saved to files by the operating parameter email_debug_option.</summary>
    [Collection(nameof(InnovatorServerHost))]
    public class MailingServerTests
    {
        private const string Admin = "D68C7DF86C60B72BC4B739644881A3B6";

        [Fact]
        public async Task EmailItem_MailsTheIdentitysUserAndAnswersOk()
        {
            // The configuration key sets the operating parameter, so the mail is saved as a file
            // rather than delivered.
            using var server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence, new System.Collections.Generic.Dictionary<string, string> { ["OperatingParameters:email_debug_option"] = "file" });
            // Admin is the USER row id that receives the address, and the same id is also used
            // below as the item id and as from_user.
            server.Database.ExecuteSQL($"UPDATE [innovator].[USER] SET [EMAIL] = 'admin@example.test' WHERE [ID] = '{Admin}'");
            // A unique subject picks out this test's file among any other text files in the shared
            // temp folder.
            var subject = "Part " + Guid.NewGuid().ToString("N");
            // Going back one second lets a file written within that second still pass the
            // LastWriteTime filter.
            var since = DateTime.Now.AddSeconds(-1);

            var answer = await server.SendSoapAsync("ApplyItem", $"<Item type='Part' action='EmailItem' id='{Admin}'><___aras_email_identity_name___>Administrator</___aras_email_identity_name___>"
                + $"<___aras_email_item___><Item type='EMail Message'><subject>{subject}</subject><body_plain>See it</body_plain><from_user>{Admin}</from_user></Item></___aras_email_item___></Item>");

            Assert.Equal("Ok.", answer.SelectSingleNode("//Result")?.InnerText);
            // Assert.Single fails if no file or more than one file matches.
            var file = Assert.Single(new DirectoryInfo(Path.GetTempPath()).GetFiles("*.txt").Where(f => f.LastWriteTime >= since && File.ReadAllText(f.FullName).Contains(subject)));
            var mail = File.ReadAllText(file.FullName);
            // The file is deleted before the final check, so it is removed even when that check
            // fails.
            file.Delete();
            Assert.StartsWith("TO: \"Innovator Administrator\" <admin@example.test>", mail);
        }
    }
}
