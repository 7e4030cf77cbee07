using AgentRestApi;
using Xunit;

namespace Tests
{
    [Collection("port 4007")]
    public class AgentRestApiTests
    {
        [Fact]
        public void ReadConfigAsJsonReportsAnErrorWhenTheAgentDoesNotAnswer()
        {
            var json = new AgentRestApiFacade().ReadConfigAsJson(0);

            Assert.NotNull(json["error"]);
        }
    }
}
