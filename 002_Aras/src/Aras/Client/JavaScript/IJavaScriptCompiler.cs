/*
 * Compiles script bundles and reports whether compilation is enabled for the platform. Also
 * compiles TypeScript method bundles into output, source map and error data.
 */
namespace Aras.Client.JavaScript
{
    internal interface IJavaScriptCompiler
    {
        void UpdateOrCompileAllBundles(bool force);

        bool IsCompilationEnabled(bool osPlatformIsWindows);

        (CompilerProcessCode exitCode, string outputData, string sourceMap, string errorData) CompileTypescriptMethods(string bundleContent);

        bool OutputFolderExists();
    }
}
