/*
 * Holds the settings for compiling one server method assembly and derives the paths of its source,
 * assembly and symbol files. All three files sit in AssemblyTempDirectory and are named after
 * AssemblyInfo.AssemblyName.
 */
using System.IO;

namespace Aras.Server.MethodEvaluation.Compilers
{
    class ServerMethodCompilationOptions
    {
        public ServerMethodCompilationOptions(ServerMethodAssemblyInfo assemblyInfo) => AssemblyInfo = assemblyInfo;

        public ServerMethodAssemblyInfo AssemblyInfo { get; }

        public bool TreatWarningsAsErrors { get; set; }

        public bool IsDebug { get; set; }

        public string AssemblyTempDirectory { get; set; }

        public string ReferencedAssembliesLocation { get; set; }
        /// <summary>
        /// These paths are computed on each read, so changing AssemblyTempDirectory moves all
        /// three. For example, directory C:\Temp and name M1 give C:\Temp\M1.cs, and a null
        /// directory makes Path.Combine throw.
        /// </summary>
        public string SourceCodePath => Path.Combine(AssemblyTempDirectory, AssemblyInfo.AssemblyName + ".cs");

        public string AssemblyPath => Path.Combine(AssemblyTempDirectory, AssemblyInfo.AssemblyName + ".dll");

        public string AssemblySymbolsPath => Path.Combine(AssemblyTempDirectory, AssemblyInfo.AssemblyName + ".pdb");
    }
}
