using ElreRo.Common;
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElreRo.Tests
{
    /// <summary>
    /// New temporary folders, one of them the program's data folder for one test.
    /// </summary>
    public static class TempBasePath
    {
        public static string Create()
        {
            Constants.BasePath = NewFolder() + Path.DirectorySeparatorChar;
            return Constants.BasePath;
        }

        public static string NewFolder() =>
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ElreRo.Tests", Guid.NewGuid().ToString("N"))).FullName;
    }
}
