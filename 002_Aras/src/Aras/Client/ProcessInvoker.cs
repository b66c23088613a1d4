using System.Diagnostics;

namespace Aras.Client
{
    /// <summary>
    /// Runs a process to its end, writing the given text to its standard input, and collects its
    /// standard output, standard error and exit code.
    /// </summary>
    internal class ProcessInvoker : IProcessInvoker
    {
        public ProcessInvokeResult Invoke(ProcessStartInfo startInfo)
        {
            return Invoke(startInfo, null);
        }

        public ProcessInvokeResult Invoke(ProcessStartInfo startInfo, string processInputContent)
        {
            startInfo.RedirectStandardInput = processInputContent != null;
            using (var process = Process.Start(startInfo))
            {
                var output = startInfo.RedirectStandardOutput ? process.StandardOutput.ReadToEndAsync() : null;
                var error = startInfo.RedirectStandardError ? process.StandardError.ReadToEndAsync() : null;
                if (processInputContent != null)
                {
                    process.StandardInput.Write(processInputContent);
                    process.StandardInput.Close();
                }

                process.WaitForExit();
                return new ProcessInvokeResult
                {
                    OutputData = output?.Result,
                    ErrorData = error?.Result,
                    ExitCode = process.ExitCode
                };
            }
        }
    }
}
