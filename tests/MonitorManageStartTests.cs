/*
 * Drives the MonitorManageStart program through its entry point and its stage methods, then checks
 * the recorded call trace and the ColorConfig file. The adapter vendor is forced through
 * DisplayQuery's cache, and SetColor.ini is written to the data folder. A start runs its stages in
 * order: colour from the ini, then the white point, then the colour field with its ICC files.
 */
using System.Diagnostics;
using System.IO;
using LCDUtil;
using MonitorManageStart;
using Util.Tools;
using Xunit;

namespace Tests
{
    [Collection("LCD")]
    public class MonitorManageStartTests : LcdTestBase
    {
        // StartCommUri of App.config (testhost.dll.config) + "\SetColor.ini": a file name here.
        private const string Ini = DataDir + "SetColor.ini";
        /// <summary>
        /// NVIDIA receives the [CIRCLE] R, G and B values and EyeProtectValue 30 as its first four
        /// arguments, as the first row of the start test shows.
        /// </summary>
        private const string FullIni = "[EYEPROTECT]\nEyeProtectValue=30\nIsEnableEyeProtect=1\n[BLUEPROTECT]\nCurrentBlueProtect=500\n"
                                     + "[CIRCLE]\nR=1\nG=0.9\nB=0.8\n[TEMPERATURE]\nCurrentTemperatureSlider=183\n";

        /// <summary>Starts the program with the adapter query answering type and the given SetColor.ini; returns the trace.</summary>
        private string RunMain(DISPLAY_TYPE type, string ini)
        {
            // Setting the internal cache skips the WMI query, because GetDisplayType only queries
            // while the field is null.
            DisplayQuery.displayType = type;
            File.WriteAllText(Ini, ini);
            typeof(Program).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
            return Trace();
        }

        [Theory]
        [InlineData(DISPLAY_TYPE.DISPLAY_TYPE_NVIDIA, "StopLogger()\nEnterColorObject()\nSetTemperatureForNvidia(1,0.9,0.8,30,0.5)\nExitColorObject()\nEnterColorObject()\nExitColorObject()\n")]
        [InlineData(DISPLAY_TYPE.DISPLAY_TYPE_INTEL_OLD, "StopLogger()\nEnterColorObject()\nSetTemperature(127,255)\nSetColorAdjust(127,255)\nExitColorObject()\n")]
        [InlineData(DISPLAY_TYPE.DISPLAY_TYPE_AMD, "StopLogger()\nEnterColorObject()\nInitAdlGamut()\nSetTemperatureForAMD(1,0.9,0.8,255,0.5)\nUninitAdlGamut()\nExitColorObject()\n")]
        public void StartAppliesColourWhitePointAndGamut(DISPLAY_TYPE type, string colour)
        {
            string trace = RunMain(type, FullIni);

            // The crash handler is registered before any colour call. The white-point stage begins
            // with GetDeviceType straight after the colour stage.
            Assert.StartsWith("RegisterCrashHandler(0,0,1)\n" + colour + "GetDeviceType()\n", trace);
            Assert.Contains("InitWhitePointInfo()\nIsWhitePointAdjustValid()\n", trace);
            // While the first-default flag is not yet written, the colour-field stage applies
            // default mode 2 with the P3 file and the check file, both under IccDir.
            Assert.EndsWith("IsLcdChanged(1,1)\nReadBiosLutData3D(1)\nReadBiosLutData3D(2)\nSetColorFieldMode(2," + IccDir + "P3.icm," + IccDir + "IccCheck.icm)\n", trace);
            // The colour-field stage writes these keys in this order, with
            // IsColorFieldFirstDefaultAdjust=0 last, once the default mode has been applied.
            Assert.Equal(new[] { "ColorFieldSetType=1", "ResetColorFieldMode=1", "CurrentColorFieldMode=2", "IsColorFieldFirstDefaultAdjust=0" },
                         File.ReadAllLines(ColorConfig.StorePath));
        }

        /// <summary>A missing key stops stage 1 (NVIDIA: before any colour call) but not the later stages.</summary>
        [Theory]
        [InlineData(DISPLAY_TYPE.DISPLAY_TYPE_NVIDIA, "StopLogger()\nGetDeviceType()\n")]
        [InlineData(DISPLAY_TYPE.DISPLAY_TYPE_AMD, "StopLogger()\nEnterColorObject()\nInitAdlGamut()\nUninitAdlGamut()\nExitColorObject()\nGetDeviceType()\n")]
        [InlineData(DISPLAY_TYPE.DISPLAY_TYPE_INTEL_OLD, "StopLogger()\nEnterColorObject()\nExitColorObject()\nGetDeviceType()\n")]
        public void MissingIniKeySkipsTheColourStep(DISPLAY_TYPE type, string calls)
        {
            string trace = RunMain(type, FullIni.Replace("B=0.8\n", "").Replace("CurrentTemperatureSlider=183\n", ""));

            // NVIDIA checks the keys before entering the colour object. AMD and old Intel enter
            // and exit the object without making a colour call.
            Assert.Contains(calls, trace);
            Assert.Contains("SetColorFieldMode(2,", trace);
        }

        [Theory]
        [InlineData(DISPLAY_TYPE.DISPLAY_TYPE_AMD, 1, "0", "InitAdlGamut()\nInitWhitePointInfo()\nIsWhitePointAdjustValid()\nSetWhitePointForAmd()\nUninitAdlGamut()\n", 0, 1)]
        [InlineData(DISPLAY_TYPE.DISPLAY_TYPE_AMD, 1, "1", "InitAdlGamut()\nInitWhitePointInfo()\nIsWhitePointAdjustValid()\nUninitAdlGamut()\n", 1, 0)]
        [InlineData(DISPLAY_TYPE.DISPLAY_TYPE_INTEL, 1, "0", "SetWhitePointForIntel()\n", 0, 1)]
        [InlineData(DISPLAY_TYPE.DISPLAY_TYPE_AMD, 0, "1", "InitAdlGamut()\nInitWhitePointInfo()\nIsWhitePointAdjustValid()\nResetWhitePointForAmd()\nUninitAdlGamut()\n", 0, 0)]
        [InlineData(DISPLAY_TYPE.DISPLAY_TYPE_INTEL, 0, "1", "InitWhitePointInfo()\nIsWhitePointAdjustValid()\nResetWhitePointForIntel()\n", 0, 0)]
        public void WhitePointFirstSetupAndReset(DISPLAY_TYPE type, int first, string invalid, string calls, int firstAfter, int enabledAfter)
        {
            // On a first adjust with a valid white point, the value is set and the flags end as
            // first 0 and enabled 1. An invalid white point leaves first at 1 and writes enabled
            // 0. When it is not the first adjust, the white point is reset even if it is invalid,
            // and both flags end at 0. Intel's first set makes no validity call.
            DisplayQuery.displayType = type;
            ColorConfig.SetIsFirstAdjust(first);
            Setting("SETCOLOR_WHITEPOINT_INVALID", invalid);

            // Called directly rather than through the entry point, so the trace holds only the
            // white-point stage.
            Program.SetWhitePointData();

            Assert.Equal("GetDeviceType()\nEnterColorObject()\n" + calls + "ExitColorObject()\n", Trace());
            Assert.Equal(firstAfter, ColorConfig.GetIsFirstAdjust(-1));
            Assert.Equal(enabledAfter, ColorConfig.GetIsEnableWhitePoint(-1));
        }

        [Theory]
        [InlineData("1", "IsLcdChanged(1,1)\nSetColorFieldMode(1," + IccDir + "sRGB.icm," + IccDir + "IccCheck.icm)\n", ",CurrentColorFieldMode=1")]
        [InlineData("0", "IsLcdChanged(1,1)\n", "")]
        public void ChangedDisplayGetsTheResetMode(string changed, string calls, string stored)
        {
            Setting("SETCOLOR_LCD_CHANGED", changed);
            // Marks the default mode as already applied, so only the changed-display branch can
            // set a mode. This key is written first and so leads the file.
            ColorConfig.SetIsColorFieldFirstDefaultAdjust(0);

            // A changed display gets reset mode 1 with the sRGB file and stores it as
            // CurrentColorFieldMode. An unchanged display gets no mode call and nothing is stored.
            ColorFieldInitHandler.InitColorField();

            Assert.EndsWith(calls, Trace());
            Assert.Equal("IsColorFieldFirstDefaultAdjust=0,ColorFieldSetType=1,ResetColorFieldMode=1" + stored,
                         string.Join(",", File.ReadAllLines(ColorConfig.StorePath)));
        }

        /// <summary>
        /// The ICC files go from the program's folder to the ICC folder until the flag file says 1.
        /// Here the program's folder is the host process's (the dotnet host of the test runner), so
        /// the device config names the test's files relative to it.
        /// </summary>
        [Fact]
        public void IccFilesAreCopiedOnce()
        {
            string source = Directory.CreateDirectory(Path.Combine(dir, "icc")).FullName;
            // The path is written with a leading slash, matching the config's ICC paths such as
            // /p3.icm, and with a trailing slash so a file name can follow it.
            string relative = "/" + Path.GetRelativePath(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), source) + "/";
            File.WriteAllText(Path.Combine(source, "s.icm"), "sRGB");
            File.WriteAllText(Path.Combine(source, "c.icm"), "check");
            string dest = Directory.CreateDirectory(Path.Combine(dir, "dest")).FullName + "/";
            File.WriteAllText(DataDir + "devices.xml", $"<deviceCollection><iccDestPath>{dest}</iccDestPath><device type=\"STANDIN-LCD\">"
                + $"<colorField support=\"true\" iccCheckFile=\"{relative}c.icm\"><colorFieldMode mode=\"sRGB\">{relative}s.icm</colorFieldMode>"
                + "</colorField></device></deviceCollection>");
            // A flag of 0 asks for the copy, and the copy then rewrites the flag to 1.
            File.WriteAllText(DataDir + "IccFileUpdate.xml", "<update><isIccFileUpdated>0</isIccFileUpdated></update>");

            ColorFieldInitHandler.InitColorField();

            Assert.Equal("sRGB", File.ReadAllText(dest + "s.icm"));
            Assert.Equal("check", File.ReadAllText(dest + "c.icm"));
            Assert.Contains(">1<", File.ReadAllText(DataDir + "IccFileUpdate.xml"));

            File.Delete(dest + "s.icm");
            // After FeatureManager.Reset, the second init finds the flag at 1 and copies nothing,
            // so the deleted file stays missing.
            FeatureManager.Reset();
            ColorFieldInitHandler.InitColorField();

            Assert.False(File.Exists(dest + "s.icm"));
        }
    }
}
