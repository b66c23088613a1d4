/*
 * Returns the method code exactly as given, whatever the method name.
 */
namespace Aras.Server.MethodEvaluation.MethodTemplates
{
    internal static class MethodWorkaroundModifications
    {
        internal static string GetModifiedCode(string methodName, string methodCode)
        {
            return methodCode;
        }
    }
}
