using System;
using System.IO;

namespace Dalrania.Tests
{
    /// <summary>
    /// Points Mono's registry and the home folder at a temporary folder before a test touches
    /// either; call Sandbox.Ensure() first.
    /// </summary>
    public static class Sandbox
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "dalrania-tests-" + Guid.NewGuid().ToString("N"));
        static Sandbox()
        {
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            Environment.SetEnvironmentVariable("HOME", Root);
        }
        public static string Ensure()
        { return Root; }
        public static string NewFolder()
        {
            string folder = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
