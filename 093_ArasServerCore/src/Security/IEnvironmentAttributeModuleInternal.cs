/*
 * Extends the environment attribute module with a call that evaluates environment attributes.
 */
namespace Aras.Server.Core.AccessControl.Mandatory
{
    internal interface IEnvironmentAttributeModuleInternal : IEnvironmentAttributeModule
    {
        void EvaluateEnvironmentAttributes();
    }
}
