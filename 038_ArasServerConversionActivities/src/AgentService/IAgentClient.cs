namespace Aras.Server.Conversion.Activities.AgentService
{
    /// <summary>
    /// Client of the agent service's force conversion endpoint.
    /// </summary>
    internal interface IAgentClient
    {
        void StartConversion(string taskId, string ruleName);
    }
}
