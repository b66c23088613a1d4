using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace Backend.Tests.ConfigurableWebServices
{
    /// <summary>
    /// Waits for an implementation of 035's IRequestSenderFactory, without which the web services
    /// controller is not made (its vault operations take it); then it joins ApiKeyTests.
    /// </summary>
    public partial class ApiKeyTests
    {
        [Fact]
        public async Task AKeyOfTheWebService_ReachesIt_AsTheKeysUser()
        {
            using var server = WebServicesWithAKey();

            var response = await Send(server, "/ws/parts/v1/Parts", "apikey " + Key(PartsKeySecret));

            var body = await response.Content.ReadAsStringAsync();
            Assert.True(response.StatusCode == HttpStatusCode.OK, body);
            var parts = JsonDocument.Parse(body).RootElement.GetProperty("value").EnumerateArray().Select(p => p.GetProperty("item_number").GetString());
            Assert.Equal(new[] { "P-1" }, parts);
        }
    }
}
