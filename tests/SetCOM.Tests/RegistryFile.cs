using System;
using System.IO;

namespace SetCOM.Tests
{
    /// <summary>
    /// Points the registry stand-in at a fresh file of its own for each test.
    /// </summary>
    public abstract class RegistryFile : IDisposable
    {
        protected const string Key = @"HARDWARE\Devicemap\TOUCH\SER";
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        protected RegistryFile()
        {
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("COREDLL_REGISTRY", Path.Combine(Folder, "registry.txt"));
        }

        public virtual void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
