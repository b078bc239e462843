using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// One app, one data folder and one set of Forms statics at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CyleRia.Tests
{
    internal static class TestSetup
    {
        /// <summary>
        /// LogHelper fixes its log paths on first use: point the data folder at one run folder
        /// before any test, so nothing is written to the user's own folder.
        /// </summary>
        [ModuleInitializer]
        internal static void PointDataFolderAtRunFolder()
        {
            var runFolder = Path.Combine(Path.GetTempPath(), "cyleria-tests-" + Environment.ProcessId);
            Directory.CreateDirectory(runFolder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", runFolder);
            RuntimeHelpers.RunClassConstructor(typeof(CyleRia.Helpers.LogHelper).TypeHandle);
        }
    }
}
