/*
 * Gives each test its own folder under the system temp path, named with a new GUID so parallel
 * tests never share one, created in the constructor and deleted recursively on Dispose.
 */
using System;
using System.IO;

namespace AnalyzerTestSupport
{
    /// <summary>A fresh folder per test, removed afterwards.</summary>
    public sealed class TempFolder : IDisposable
    {
        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "atl-tests-" + Guid.NewGuid().ToString("N"));

        public TempFolder()
        {
            Directory.CreateDirectory(Path);
        }

        public string File(string name)
        {
            return System.IO.Path.Combine(Path, name);
        }

        public void Dispose()
        {
            // An IOException is swallowed, so a file still held open leaves the folder behind
            // instead of failing the test.
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }
    }
}
