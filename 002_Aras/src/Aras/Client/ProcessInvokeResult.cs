/*
 * Holds the error text, output text and exit code of one process run.
 */
namespace Aras.Client
{
    internal struct ProcessInvokeResult
    {
        internal string ErrorData;
        internal string OutputData;
        internal int ExitCode;
    }
}
