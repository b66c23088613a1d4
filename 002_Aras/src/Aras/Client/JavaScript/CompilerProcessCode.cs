/*
 * Exit codes of the compiler process: zero for success, one for error.
 */
namespace Aras.Client.JavaScript
{
    internal enum CompilerProcessCode
    {
        OK = 0,
        Error = 1
    }
}
