/*
 * Runs the LCDAssistant entry point with one argument and compares the recorded calls. The
 * monitor-mode argument is matched ignoring case and a leading space. The desktop is extended only
 * when there are two monitors, and any other argument makes no call at all.
 */
using Xunit;

namespace Tests
{
    [Collection("LCD")]
    public class LcdAssistantTests : LcdTestBase
    {
        [Theory]
        [InlineData("1", "lcd_monitor_mode#0", "GetPhyMonitorCount()\n")]
        [InlineData("2", " LCD_MONITOR_MODE#0", "GetPhyMonitorCount()\nSetDisplayConfig(0,(nil),0,(nil),0x84)\n")]
        [InlineData("2", "other", "")]
        public void MonitorModeExtendsTheDesktopFromTwoMonitors(string monitors, string argument, string calls)
        {
            Setting("SETCOLOR_MONITORS", monitors);

            typeof(LCDAssistant.Handler).Assembly.EntryPoint.Invoke(null, new object[] { new[] { argument } });

            Assert.Equal(calls, Trace());
        }
    }
}
