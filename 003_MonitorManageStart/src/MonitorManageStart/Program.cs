/*
 * Runs the startup sequence for the display color tools. It registers the native crash handler,
 * stops the startup log and records the user's locale name in a text file. It then applies the
 * stored color temperature from SetColor.ini for NVIDIA, old Intel or AMD graphics, checks or
 * applies the white point, and finally hands off to ColorFieldInitHandler. Main wraps these in
 * three separate try blocks, so a failure in one group is logged and the later groups still run.
 * Native color calls sit between EnterColorObject and ExitColorObject, and AMD gamut calls also
 * sit between InitAdlGamut and UninitAdlGamut.
 */
using LCDUtil;
using Util.Tools;
using System;
using System.Configuration;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;

namespace MonitorManageStart
{
    class Program
    {
        /// <summary>
        /// Win32 INI helpers used by Read and Write; GetPrivateProfileString copies the value into
        /// a buffer whose size the caller supplies.
        /// </summary>
        [DllImport("kernel32")]
        private static extern int WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// Working copies of the white-point flags that SetWhitePointData loads from ColorConfig
        /// and saves back to it.
        /// </summary>
        public static int IsEnableWhitePointAdjust { set; get; }
        public static int IsFirstDefaultAdjust { set; get; }

        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void EnterColorObject();

        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ExitColorObject();

        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetColorAdjust(uint uColorTemp, uint uColorBlue);

        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetTemperature(uint uColorTemp, uint uColorBlue);

        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetTemperatureForNvidia(float r, float g, float b, uint eyeProtectValue, double currentBlueProtect);

        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void StopLogger();

        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void InitAdlGamut();

        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void UninitAdlGamut();

        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetWhitePointForAmd();

        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ResetWhitePointForAmd();

        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int InitWhitePointInfo();

        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int IsWhitePointAdjustValid();

        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void GetDeviceType([Out][MarshalAs(UnmanagedType.LPStr)] StringBuilder deviceType);

        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetTemperatureForAMD(float r, float g, float b, uint colorBlue, double protectValue);

        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetWhitePointForIntel();

        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ResetWhitePointForIntel();

        static void Main(string[] args)
        {
            try
            {
                Logger.LoggerInfo("MonitorManageStart Run...");
                HwDumpFile.CPPDLL.RegisterCrashHandler(false, false, 1); //此句代码必须写在dll启动的最前面

                //停止记录启动日志
                StopLogger();

                // Writes the current locale name to a text file, but only when Language.xml is
                // present under the StartUri setting.
                SetMouseRightMenuName setMouseRightMenuName = new SetMouseRightMenuName();
                // 执行完后检查注册表中语言设置是否修改
                setMouseRightMenuName.ModifyMouseRightMenuName();

                // Returns at once unless the display is NVIDIA; SetColorDll below handles old
                // Intel and AMD.
                SetColorTemperatureForNvidia();

                SetColorDll();
            }
            catch (Exception e)
            {
                Logger.LoggerError("Main Exception:" + e.Message);
            }

            try
            {
                // Kept in its own try so white-point handling still runs when the
                // color-temperature block above failed.
                SetWhitePointData();
            }
            catch (Exception e)
            {
                Logger.LoggerError("SetWhitePointData Exception:" + e.Message);
            }

            try
            {
                ColorFieldInitHandler.InitColorField();
            }
            catch (Exception e)
            {
                Logger.LoggerError("InitColorField Exception:" + e.Message);
            }
        }

        public static void SetColorTemperatureForNvidia()
        {
            if (DisplayQuery.GetDisplayType() != DISPLAY_TYPE.DISPLAY_TYPE_NVIDIA)
            {
                return;
            }

            string strIniFilePath = INIFilePath;

            if (!File.Exists(strIniFilePath))
            {
                return;
            }

            // Every value is parsed before EnterColorObject, so a missing key (empty string)
            // throws before the color object is entered and Enter and Exit stay paired.
            int eyeProtectValue = int.Parse(Read("EYEPROTECT", "EyeProtectValue", "", strIniFilePath));
            double currentBlueProtect = double.Parse(Read("BLUEPROTECT", "CurrentBlueProtect", "", strIniFilePath));
            float r = float.Parse(Read("CIRCLE", "R", "", strIniFilePath));
            float g = float.Parse(Read("CIRCLE", "G", "", strIniFilePath));
            float b = float.Parse(Read("CIRCLE", "B", "", strIniFilePath));
            // The stored blue-protect value is scaled down by 1000 before it goes to the native
            // call, so 500 becomes 0.5.
            currentBlueProtect = currentBlueProtect / 1000.0;

            EnterColorObject();
            SetTemperatureForNvidia(r, g, b, (uint)eyeProtectValue, currentBlueProtect);

            ExitColorObject();
        }

        /// <summary>
        /// Maps a slider position to the value passed to SetTemperature by integer division of
        /// 93330 - 255 × value by 366: position 0 gives 255, 1 gives 93075/366 = 254, and 366 gives
        /// 0.
        /// </summary>
        private static uint ChangePositionToColorTemp(int value)
        {
            return ((uint)(93330 - 255 * value) / 366);
        }

        private static void SetColorDll()
        {
            // Entered before the try so that the missing-file return, a caught exception and the
            // normal path all reach ExitColorObject.
            EnterColorObject();
            try
            {
                string strIniFilePath = INIFilePath;

                if (!File.Exists(strIniFilePath))
                {
                    ExitColorObject();
                    return;
                }

                DISPLAY_TYPE type = DisplayQuery.GetDisplayType();
                // Only old Intel and AMD displays are handled here; any other type does nothing
                // between Enter and Exit.
                if (type == DISPLAY_TYPE.DISPLAY_TYPE_INTEL_OLD)
                {
                    int currentTemp = int.Parse(Read("TEMPERATURE", "CurrentTemperatureSlider", "", strIniFilePath));

                    // A flag of 0 passes 0 as the blue value and any other flag passes 255; the
                    // same pair goes to both SetTemperature and SetColorAdjust.
                    if (int.Parse(Read("EYEPROTECT", "IsEnableEyeProtect", "", strIniFilePath)) == 0)
                    {
                        SetTemperature(ChangePositionToColorTemp(currentTemp), 0);
                        SetColorAdjust(ChangePositionToColorTemp(currentTemp), 0);
                    }
                    else
                    {
                        SetTemperature(ChangePositionToColorTemp(currentTemp), 255);
                        SetColorAdjust(ChangePositionToColorTemp(currentTemp), 255);
                    }

                }
                else if (type == DISPLAY_TYPE.DISPLAY_TYPE_AMD)
                {
                    // Parse failures inside this call are caught by the handler below, which still
                    // lets ExitColorObject run.
                    SetColorForAmdNew(strIniFilePath);
                }
            }
            catch (Exception ex)
            {
                Logger.LoggerError("SetColorDll Exception:" + ex.Message);
            }

            ExitColorObject();
        }

        private static void SetColorForAmdNew(string strIniFilePath)
        {
            // AMD gamut calls must sit between InitAdlGamut and UninitAdlGamut, which also runs
            // when a value does not parse.
            InitAdlGamut();
            try
            {
                // Any non-zero eye-protect flag maps to 255 and zero maps to 0; the blue-protect
                // value is divided by 1000 as in the NVIDIA path.
                int colorBlue = int.Parse(Read("EYEPROTECT", "IsEnableEyeProtect", "", strIniFilePath)) == 0 ? 0 : 255;
                double protectValue = double.Parse(Read("BLUEPROTECT", "CurrentBlueProtect", "", strIniFilePath));
                float r = float.Parse(Read("CIRCLE", "R", "", strIniFilePath));
                float g = float.Parse(Read("CIRCLE", "G", "", strIniFilePath));
                float b = float.Parse(Read("CIRCLE", "B", "", strIniFilePath));
                protectValue /= 1000.0;

                SetTemperatureForAMD(r, g, b, (uint)colorBlue, protectValue);
            }
            finally
            {
                UninitAdlGamut();
            }
        }

        public class SetMouseRightMenuName
        {
            /// <summary>
            /// Proceeds only when Language.xml exists under the StartUri setting; the value
            /// GetCurrentLanguage returns is discarded, and only its file write matters here.
            /// </summary>
            public void ModifyMouseRightMenuName()
            {
                if (!File.Exists(ConfigurationManager.AppSettings["StartUri"] + @"\Language.xml"))
                {
                    return;
                }
                GetCurrentLanguage();
            }
            /// <summary>
            /// Looks up the current user's regional settings under HKEY_USERS by SID and writes
            /// LocaleName to language.txt. The returned string is filled only on that first path
            /// and stays empty when the fallback runs.
            /// </summary>
            private string GetCurrentLanguage()
            {
                string languageName = "";
                string _sid = WindowsIdentity.GetCurrent().User.ToString();
                Microsoft.Win32.RegistryKey software = Microsoft.Win32.Registry.Users;
                Microsoft.Win32.RegistryKey rkey = software.OpenSubKey(_sid + "\\Control Panel\\International", true);
                string sPath = @"C:\ProgramData\Comms\HwLcdEnhancement\language.txt";

                if (rkey != null)
                {
                    languageName = rkey.GetValue("LocaleName").ToString();
                    rkey.Close();

                    try
                    {
                        // A failed file write is logged rather than thrown to the caller.
                        File.WriteAllText(sPath, languageName);
                    }
                    catch (Exception ex)
                    {
                        Logger.LoggerError("GetCurrentLanguage Exception:" + ex.Message);
                    }
                }
                else
                {
                    // Fallback used when the user's hive has no International key: tries Control
                    // Panel\International directly under HKEY_USERS, and writes en-US when that
                    // key is missing too.
                    rkey = software.OpenSubKey(@"Control Panel\International", true);

                    try
                    {
                        if (rkey != null)
                            File.WriteAllText(sPath, rkey.GetValue("LocaleName").ToString());
                        else
                            File.WriteAllText(sPath, "en-US");
                    }
                    catch (Exception ex)
                    {
                        Logger.LoggerError("GetCurrentLanguage Exception:" + ex.Message);
                    }
                    if (rkey != null)
                        rkey.Close();
                }
                software.Close();
                return languageName;
            }
        }

        /// <summary>
        /// Reads Section/Key through GetPrivateProfileString into a 1024-character buffer, with
        /// NoText as the default for a missing key. If iniFilePath does not exist, it reads the
        /// fixed SetColor.ini path instead, and it returns an empty string when neither file
        /// exists. Callers pass an empty default, so a missing key or file yields an empty string
        /// that their int, float or double parsing rejects.
        /// </summary>
        public static string Read(string Section, string Key, string NoText, string iniFilePath)
        {
            if (File.Exists(iniFilePath))
            {
                StringBuilder value = new StringBuilder(1024);
                GetPrivateProfileString(Section, Key, NoText, value, 1024, iniFilePath);
                return value.ToString();
            }
            else
            {
                string defaultIniFilePath = @"C:\Program Files\Galvorio\HwLcdEnhancement\SetColor.ini";
                if (File.Exists(defaultIniFilePath))
                {
                    StringBuilder value = new StringBuilder(1024);
                    GetPrivateProfileString(Section, Key, NoText, value, 1024, defaultIniFilePath);
                    return value.ToString();
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Applies or validates the display white point once per start when the feature is
        /// supported. While the first-adjust flag is non-zero, it applies the vendor white point
        /// and saves both flags. Once that flag is 0, it only verifies the white point and resets
        /// it when the check fails.
        /// </summary>
        public static void SetWhitePointData()
        {
            if (!FeatureManager.IsSupportWhitePoint())
            {
                // Unsupported hardware stores the enable flag as 0 without touching the native
                // color object.
                ColorConfig.SetIsEnableWhitePoint(0);
                return;
            }

            EnterColorObject();
            DISPLAY_TYPE type = DisplayQuery.GetDisplayType();
            if (type == DISPLAY_TYPE.DISPLAY_TYPE_AMD)
            {
                // AMD needs the ADL gamut initialized for the white-point calls; both exit paths
                // below call UninitAdlGamut for AMD before ExitColorObject.
                InitAdlGamut();
            }

            IsFirstDefaultAdjust = ColorConfig.GetIsFirstAdjust(0);

            //为节省保存标记，把首次设置逻辑单独处理
            if (0 != IsFirstDefaultAdjust)
            {
                IsEnableWhitePointAdjust = ColorConfig.GetIsEnableWhitePoint(1);
                if (type == DISPLAY_TYPE.DISPLAY_TYPE_AMD)
                {
                    // Short-circuit order is InitWhitePointInfo, then the validity check, then the
                    // apply. The first non-zero result stops the chain, disables the adjust and
                    // keeps the first-adjust flag set, so the next start tries again.
                    if (0 != InitWhitePointInfo() || 0 != IsWhitePointAdjustValid() || 0 != SetWhitePointForAmd())
                    {
                        IsEnableWhitePointAdjust = 0;
                        Logger.LoggerError("Set Default WhitePoint For Amd Failed!");
                    }
                    else
                    {
                        // Clearing the first-adjust flag sends later starts to the validation path
                        // below.
                        IsFirstDefaultAdjust = 0;
                    }
                }
                else if (type == DISPLAY_TYPE.DISPLAY_TYPE_INTEL)
                {
                    // Intel applies directly, without InitWhitePointInfo or the validity check.
                    if (0 != SetWhitePointForIntel())
                    {
                        IsEnableWhitePointAdjust = 0;
                        Logger.LoggerError("Set Default WhitePoint For Intel Failed!");
                    }
                    else
                    {
                        IsFirstDefaultAdjust = 0;
                    }
                }

                if (type == DISPLAY_TYPE.DISPLAY_TYPE_AMD)
                {
                    UninitAdlGamut();
                }

                ExitColorObject();
                // Both flags are saved after the native objects are released. For display types
                // other than AMD and Intel they are saved unchanged, so the first-adjust branch
                // repeats on every start.
                ColorConfig.SetIsEnableWhitePoint(IsEnableWhitePointAdjust);
                ColorConfig.SetIsFirstAdjust(IsFirstDefaultAdjust);
                return;
            }

            //非首次校验逻辑
            if (0 != InitWhitePointInfo() || 0 != IsWhitePointAdjustValid())
            {
                // When the stored white point cannot be initialized or is no longer valid, the
                // vendor reset runs. The enable flag is cleared and saved only if the reset
                // returns 0; otherwise the stored state is left as is.
                if (type == DISPLAY_TYPE.DISPLAY_TYPE_AMD)
                {
                    if (0 == ResetWhitePointForAmd())
                    {
                        IsEnableWhitePointAdjust = 0;
                        ColorConfig.SetIsEnableWhitePoint(IsEnableWhitePointAdjust);
                    }
                }
                else if (type == DISPLAY_TYPE.DISPLAY_TYPE_INTEL)
                {
                    if (0 == ResetWhitePointForIntel())
                    {
                        IsEnableWhitePointAdjust = 0;
                        ColorConfig.SetIsEnableWhitePoint(IsEnableWhitePointAdjust);
                    }
                }
            }

            if (type == DISPLAY_TYPE.DISPLAY_TYPE_AMD)
            {
                UninitAdlGamut();
            }

            ExitColorObject();
        }

        /// <summary>
        /// Writes Section/Key through WritePrivateProfileString and reports a non-zero result as
        /// true. If iniFilePath is missing, it writes to SetColor.ini under the StartUri setting
        /// instead, a different fallback from Read's fixed path, and it returns false when neither
        /// file exists.
        /// </summary>
        public static bool Write(string Section, string Key, string Value, string iniFilePath)
        {
            if (File.Exists(iniFilePath))
            {
                if (WritePrivateProfileString(Section, Key, Value, iniFilePath) != 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                string strIniFilePath = ConfigurationManager.AppSettings["StartUri"] + @"\SetColor.ini";
                if (File.Exists(strIniFilePath))
                {
                    if (WritePrivateProfileString(Section, Key, Value, strIniFilePath) != 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Built on each read from the StartCommUri app setting plus \SetColor.ini; both
        /// color-temperature steps check that this file exists before reading values.
        /// </summary>
        public static string INIFilePath
        {
            get
            {
                return ConfigurationManager.AppSettings["StartCommUri"] + @"\SetColor.ini";
            }
        }
    }
}
