using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace RaccoonReader.Tests
{
    /// <summary>
    /// The app's isolated store lies under the user's data folder. The tests get a fresh one of
    /// their own, so the phone shell's library and the tests never meet.
    /// </summary>
    internal static class TestStore
    {
        [ModuleInitializer]
        internal static void UseOwnStore()
        {
            var folder = Path.Combine(Path.GetTempPath(), "raccoon-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => Directory.Delete(folder, true);
        }
    }
}
