/*
 * Runs a portable Node.js install under the web root to build JavaScript bundles and to compile
 * TypeScript method code with esbuild. The constructor stores the web root in a static field and
 * reads jsBundleList.json into esbuild alias arguments. CompileTypescriptMethods appends these
 * arguments so that imports resolve to prebuilt *.es.js files in jsBundles.
 * UpdateOrCompileAllBundles runs build.js under a static lock, and only when forced or when the
 * jsBundles folder is missing. It appends any stderr text to a log in that folder. The presence of
 * jsBundles serves as the marker that bundles exist.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO.Abstractions;
using System.Runtime.InteropServices;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;

namespace Aras.Client.JavaScript
{
    internal class JavaScriptCompiler : IJavaScriptCompiler
    {
        private readonly IFileSystem _fileSystem;
        private readonly IConfiguration _configuration;
        private readonly IProcessInvoker _processInvoker;

        /// <summary>
        /// Folder under the web root that holds the built bundles and compile.log.
        /// OutputFolderExists tests for this folder.
        /// </summary>
        internal const string OutputFolderName = "jsBundles";

        private const string BundleListConfigFolderName = "Modules";
        /// <summary>
        /// These locks are static, so builds and log writes are serialized across every instance in
        /// the process, not just within one instance.
        /// </summary>
        private static readonly object LockForWorkWithLog = new object();
        private static readonly object LockForWorkWithBundles = new object();
        /// <summary>
        /// Static and overwritten by every constructor call, so all instances use the web root
        /// passed to the most recently constructed one.
        /// </summary>
        private static string _basePath;

        private const string LogFileName = "compile.log";
        private const string NodeJsPortableUri = "nodejs";

        private const string DisableJsCompilation = "DisableJsCompilation";

        /// <summary>
        /// Space-separated esbuild --alias arguments. The value stays empty when the config file is
        /// missing, empty or not valid JSON, and then no aliases are passed.
        /// </summary>
        private string _esBuildAliasesString = string.Empty;

        public JavaScriptCompiler(IWebHostEnvironment env, IConfiguration configuration, IFileSystem fileSystem, IProcessInvoker processInvoker)
        {
            _basePath = env.WebRootPath;
            _configuration = configuration;
            _fileSystem = fileSystem;
            _processInvoker = processInvoker;

            LoadBundleAliases();
        }

        /// <summary>
        /// Each top-level property name in jsBundleList.json becomes one alias, and the property
        /// values are never read. A key named core gives --alias:core=../jsBundles/core.es.js,
        /// pointing at the prebuilt file in the output folder.
        /// </summary>
        private void LoadBundleAliases()
        {
            string configFilePath = _fileSystem.Path.Combine(_basePath, BundleListConfigFolderName, "jsBundleList.json");
            string fileJsonText = _fileSystem.File.Exists(configFilePath) ? _fileSystem.File.ReadAllText(configFilePath) : null;

            if (!string.IsNullOrEmpty(fileJsonText))
            {
                // Only JsonReaderException is swallowed, so construction still succeeds with no
                // aliases on malformed JSON. Other exception types propagate.
                try
                {
                    var jsonData = Newtonsoft.Json.Linq.JObject.Parse(fileJsonText);

                    var aliasList = new System.Collections.Generic.List<string>();

                    foreach (var prop in jsonData)
                    {
                        string alias = string.Format(
                            CultureInfo.InvariantCulture, "--alias:{0}=../{1}/{0}.es.js", prop.Key, OutputFolderName);
                        aliasList.Add(alias);
                    }

                    _esBuildAliasesString = string.Join(" ", aliasList);
                }
                catch (Newtonsoft.Json.JsonReaderException) { }
            }
        }

        /// <summary>
        /// Returns true only on Windows when DisableJsCompilation is false or absent.
        /// GetValue&lt;bool&gt; yields false for a missing key.
        /// </summary>
        public bool IsCompilationEnabled(bool osPlatformIsWindows)
        {
            return osPlatformIsWindows && !_configuration.GetValue<bool>(DisableJsCompilation);
        }

        /// <summary>
        /// With force false, the method returns early when jsBundles already exists. It also
        /// returns silently, with no log entry, when the nodejs folder is missing.
        /// </summary>
        public void UpdateOrCompileAllBundles(bool force)
        {
            if (!force && OutputFolderExists())
            {
                return;
            }

            string nodejsDirectory = _fileSystem.Path.Join(_basePath, NodeJsPortableUri);
            if (!_fileSystem.Directory.Exists(nodejsDirectory))
            {
                return;
            }

            lock (LockForWorkWithBundles)
            {
                if (!force && OutputFolderExists()) // make sure that the files were not compiled while the process was waiting for lock release
                {
                    return;
                }

                string nodeFilepath = _fileSystem.Path.Join(nodejsDirectory, "node.exe");
                var info = new ProcessStartInfo
                {
                    FileName = nodeFilepath,
                    Arguments = "build.js",
                    WorkingDirectory = nodejsDirectory,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true
                };

                // The ProcessStartInfo environment starts as a copy of the current process
                // environment, so this setting affects only the child process.
                info.EnvironmentVariables["NODE_ENV"] = "production";

                // run "nodejs/build.js" file to regenerate "*.es" files with ESBUILD
                ProcessInvokeResult result = _processInvoker.Invoke(info);
                // Only stderr text is logged. The exit code and stdout are not examined here.
                if (!string.IsNullOrEmpty(result.ErrorData))
                {
                    WriteLog(result.ErrorData);
                }
            }
        }

        private string GetEsbuildNpmFilePath(string nodejsDirectory)
        {
            var currentArchValue = RuntimeInformation.OSArchitecture.ToString().ToLowerInvariant();
            var fileName = OperatingSystem.IsLinux() ? "bin/esbuild" : "esbuild.exe";
            var os = OperatingSystem.IsLinux() ? "linux" : "win32";
            var npmModuleFilePath = $"@esbuild/{os}-{currentArchValue}/{fileName}";

            var esbuildFilePath = _fileSystem.Path.Combine(nodejsDirectory, "node_modules", npmModuleFilePath);
            return esbuildFilePath;
        }

        /// <summary>
        /// Sends the TypeScript source to esbuild on stdin and returns the minified ESM output
        /// separated from its inline source map. A missing nodejs folder returns Error with null
        /// strings. A missing esbuild binary returns Error with empty output and errorData naming
        /// the path it checked.
        /// </summary>
        public (CompilerProcessCode exitCode, string outputData, string sourceMap, string errorData) CompileTypescriptMethods(string bundleContent)
        {
            string nodejsDirectory = _fileSystem.Path.Join(_basePath, NodeJsPortableUri);
            if (!_fileSystem.Directory.Exists(nodejsDirectory))
            {
                return (CompilerProcessCode.Error, null, null, null);
            }

            var esbuildNpmFilePath = GetEsbuildNpmFilePath(nodejsDirectory);
            if (!_fileSystem.File.Exists(esbuildNpmFilePath))
            {
                return (CompilerProcessCode.Error, string.Empty, string.Empty, "esbuild executable file is not found by path \"" + esbuildNpmFilePath + "\"");
            }

            // No entry file is named, so esbuild reads the source from stdin. That is why standard
            // input is redirected and bundleContent is passed to Invoke.
            var args =
                "--loader=ts --sourcemap=inline --minify --bundle --format=esm " + // major arguments
                "--external:../jsBundles/*.es.js " + // define all *.es.js modules as external, it is means that will not be added to the created bundle
                _esBuildAliasesString; // use already compiled *.es versions of each singular js file [this was created in jsBundle.json}

            var info = new ProcessStartInfo
            {
                FileName = esbuildNpmFilePath,   // executable file
                Arguments = args,               // esbuild arguments to compile esbuild ts script
                WorkingDirectory = nodejsDirectory,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,  
                StandardErrorEncoding = System.Text.Encoding.UTF8
            };

            string outputData = string.Empty;
            string sourceMap = string.Empty;
            CompilerProcessCode exitCode = CompilerProcessCode.OK;
            string errorData = string.Empty;

            var result = _processInvoker.Invoke(info, bundleContent);
            // errorData is returned whether or not compilation succeeds, so stderr warnings reach
            // the caller even when the exit code is OK.
            errorData = result.ErrorData;
            // Any exit code other than the OK value maps to Error, and outputData and sourceMap
            // then stay empty.
            if (result.ExitCode != (int)CompilerProcessCode.OK)
            {
                exitCode = CompilerProcessCode.Error;
            }
            else
            {
                outputData = result.OutputData;
                
                // Extract sourceMapUrl from the result if exist.
                const string SourceMapUrlString = "//# sourceMappingURL=data:application/json;base64,";

                // The inline map is a base64 data URL comment after the code. Text after the
                // marker is decoded as UTF-8 JSON into sourceMap, and text before it becomes
                // outputData. Without the marker, the full output is returned with an empty map.
                var indexOfSourceMapUrl = result.OutputData.IndexOf(SourceMapUrlString, StringComparison.Ordinal);
                if (indexOfSourceMapUrl != -1) // has source maps
                {
                    var sourceMapBytesAsBase64 = result.OutputData.Substring(indexOfSourceMapUrl + SourceMapUrlString.Length);
                    outputData = result.OutputData.Substring(0, indexOfSourceMapUrl);

                    var sourceMapBytes = Convert.FromBase64String(sourceMapBytesAsBase64);
                    sourceMap = System.Text.Encoding.UTF8.GetString(sourceMapBytes);
                }
            }

            return (exitCode, outputData, sourceMap, errorData);
        }

        /// <summary>
        /// Used both as the already-built test in UpdateOrCompileAllBundles and by the bundle
        /// health check.
        /// </summary>
        public bool OutputFolderExists()
        {
            string jsBundlesPath = GetOutputAbsolutPath();
            return _fileSystem.Directory.Exists(jsBundlesPath);
        }

        private string GetOutputAbsolutPath()
        {
            return _fileSystem.Path.Join(_basePath, OutputFolderName);
        }

        /// <summary>
        /// Prefixes each entry with the local time formatted in the current culture. It appends the
        /// entry to compile.log and creates jsBundles first if that folder does not exist yet.
        /// </summary>
        private void WriteLog(string data)
        {
            lock(LockForWorkWithLog)
            {
                CultureInfo currentCulture = System.Globalization.CultureInfo.CurrentCulture;
                string message = DateTime.Now.ToString(currentCulture);
                message += Environment.NewLine;
                message += data;
                message += Environment.NewLine;

                string jsBundlesPath = GetOutputAbsolutPath();
                if (!OutputFolderExists())
                {
                    _fileSystem.Directory.CreateDirectory(jsBundlesPath);
                }
                _fileSystem.File.AppendAllText(_fileSystem.Path.Join(jsBundlesPath, LogFileName), message);
            }
        }
    }
}
