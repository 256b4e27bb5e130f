using ElreRo.Common;
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElreRo.Tests
{
    /// <summary>
    /// Points the program's data folder at a new temporary folder for one test.
    /// </summary>
    public static class TempBasePath
    {
        public static string Create()
        {
            var path = Path.Combine(Path.GetTempPath(), "ElreRo.Tests", Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(path);
            Constants.BasePath = path;
            return path;
        }
    }
}
