/*
 * Contract returning the name of the method configuration to use.
 */
namespace Aras.Server.MethodEvaluation.MethodConfig
{
  internal interface IMethodConfigSettings
  {
    string GetMethodConfigName();
  }
}
