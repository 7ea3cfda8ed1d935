/*
 * Runs the AnalyzerTaskHost program as a user does (dotnet AnalyzerTaskHost.dll ...), from the
 * host project's own build output, and returns its exit code and output.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace AnalyzerTestSupport
{
    public static class HostRunner
    {
        public sealed class Result
        {
            public int ExitCode;
            public string Output;
            public string Error;
        }

        /// <summary>&lt;repo&gt;/AnalyzerTaskHost/bin/&lt;configuration&gt;/&lt;tfm&gt;/AnalyzerTaskHost.dll, in this test's configuration.</summary>
        public static string HostAssemblyPath
        {
            get
            {
                // AppContext.BaseDirectory ends with a separator, and trimming it lets
                // DirectoryInfo name the last folder: for …/bin/Release/<tfm> the tfm is the
                // folder's own name and the configuration its parent's.
                var bin = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
                string tfm = bin.Name;
                string configuration = bin.Parent.Name;
                // Walks up from the test output folder until one holds
                // AnalyzerTaskHost/AnalyzerTaskHost.csproj; the path assumes the host was built
                // with the same configuration and target framework as the tests.
                for (DirectoryInfo dir = bin; dir != null; dir = dir.Parent)
                {
                    if (File.Exists(Path.Combine(dir.FullName, "AnalyzerTaskHost", "AnalyzerTaskHost.csproj")))
                    {
                        return Path.Combine(dir.FullName, "AnalyzerTaskHost", "bin", configuration, tfm, "AnalyzerTaskHost.dll");
                    }
                }
                throw new FileNotFoundException("AnalyzerTaskHost project not found above " + bin.FullName);
            }
        }

        public static Result Run(params string[] args)
        {
            return RunIn(null, args);
        }

        /// <summary>Runs the host as a process, with its current folder set to workingDirectory (null: this one).</summary>
        public static Result RunIn(string workingDirectory, params string[] args)
        {
            // Three levels up from the runtime directory is the dotnet root that holds the muxer;
            // when no file is there, the bare name "dotnet" is resolved through PATH.
            string dotnet = Path.GetFullPath(Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "..", "..", "..",
                RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "dotnet.exe" : "dotnet"));
            // An empty WorkingDirectory makes the child start in this process's current folder,
            // which is what a null workingDirectory means.
            var start = new ProcessStartInfo(File.Exists(dotnet) ? dotnet : "dotnet")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                WorkingDirectory = workingDirectory ?? string.Empty
            };
            // ArgumentList passes each argument separately, so paths with spaces need no quoting.
            start.ArgumentList.Add(HostAssemblyPath);
            foreach (string arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            using (Process process = Process.Start(start))
            {
                // Stderr is read asynchronously while stdout is read to its end, so a child that
                // fills the stderr pipe cannot block both processes.
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return new Result { ExitCode = process.ExitCode, Output = output, Error = error.Result };
            }
        }
    }
}
