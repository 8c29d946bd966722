using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using LCDUtil;
using Util.Tools;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The LCD tests share process-wide state (current folder, environment, static caches), so they
    /// run alone, after the parallel tests.
    /// </summary>
    [CollectionDefinition("LCD", DisableParallelization = true)]
    public class LcdCollection
    {
    }

    /// <summary>
    /// Each test runs in its own temp current folder, where the hard-coded Windows paths become file
    /// names and the stand-ins write their trace and log; the colour settings are stored there too.
    /// </summary>
    public abstract class LcdTestBase : IDisposable
    {
        // The native stand-ins read the process environment, which Environment.SetEnvironmentVariable
        // does not change on Linux.
        [DllImport("libc")]
        private static extern int setenv(string name, string value, int overwrite);
        [DllImport("libc")]
        private static extern int unsetenv(string name);

        protected const string DataDir = @"C:\ProgramData\Comms\HwLcdEnhancement\";
        protected const string IccDir = @"C:\Windows\System32\spool\drivers\color\";
        protected readonly string dir = Directory.CreateTempSubdirectory("lcd-").FullName;
        private readonly string oldDir = Environment.CurrentDirectory;
        private readonly CultureInfo oldCulture = CultureInfo.CurrentCulture;

        protected LcdTestBase()
        {
            Environment.CurrentDirectory = dir;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            foreach (string name in new[] { "SETCOLOR_MONITORS", "SETCOLOR_DEVICE_TYPE", "SETCOLOR_LCD_CHANGED", "SETCOLOR_WHITEPOINT_INVALID" })
            {
                unsetenv(name);
            }
            setenv("STANDIN_TRACE", Path.Combine(dir, "trace.log"), 1);
            setenv("LOGHELPER_FILE", Path.Combine(dir, "log.txt"), 1);
            ColorConfig.StorePath = Path.Combine(dir, "ColorConfig.ini");
            DisplayQuery.displayType = DISPLAY_TYPE.DISPLAY_TYPE_NONE;
            FeatureManager.Reset();
        }

        protected static void Setting(string name, string value)
        {
            setenv(name, value, 1);
        }

        /// <summary>The native calls recorded so far, one "Function(args)" a line.</summary>
        protected string Trace()
        {
            string path = Path.Combine(dir, "trace.log");
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = oldDir;
            CultureInfo.CurrentCulture = oldCulture;
            Directory.Delete(dir, true);
        }
    }
}
