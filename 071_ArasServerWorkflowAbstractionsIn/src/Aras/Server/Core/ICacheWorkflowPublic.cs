/*
 * Declares one lookup that takes an id string and returns the default workflow as a string.
 */
namespace Aras.Server.Core
{
    internal interface ICacheWorkflowPublic
    {
        string GetDefaultWorkflow(string id);
    }
}
