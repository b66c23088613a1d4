/*
 * Runs a process, optionally feeding it input text, and returns its exit code and output.
 */
using System.Diagnostics;

namespace Aras.Client
{
    internal interface IProcessInvoker
    {
        ProcessInvokeResult Invoke(ProcessStartInfo startInfo);

        ProcessInvokeResult Invoke(ProcessStartInfo startInfo, string processInputContent);
    }
}
