/*
 * Wraps native calls for folder paths, file deletion, a per-user settings store of integers and
 * byte strings, a connectivity check and a working-set trim. The path getters hand a MAX_NAME byte
 * buffer to the native side, decode what it wrote and turn failure into an empty string after
 * logging. The static registry wrappers all address one fixed key path with a named value and drop
 * the native result. The instance methods are reached through the shared object that GetInstance
 * creates on first use.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace RaldeTro.Common
{
    public class BaseHelper
    {
        [DllImport("wininet.dll")]
        public static extern bool InternetGetConnectedState(int Description, int ReservedValue);

        /// <summary>
        /// Size of every byte buffer handed to the native path getters and the SizeConst of the
        /// array parameters; a buffer shorter than this gives the native side less room than these
        /// declarations announce.
        /// </summary>
        public const int MAX_NAME = 1024;

        [DllImport("SmartAudioUITrans.dll")]
        public static extern bool CreateSmartAudioPath();

        /// <summary>
        /// Passing ref buffer[0] gives the native side the address of the first element of the
        /// caller's array. The signature carries no length, so callers allocate MAX_NAME bytes
        /// before calling.
        /// </summary>
        [DllImport("SmartAudioUITrans.dll")]
        public static extern bool GetSmartAudioTextPath(ref byte str);

        [DllImport("SmartAudioUITrans.dll")]
        public static extern bool GetSmartAudioMediaPath(ref byte str);

        [DllImport("SmartAudioUITrans.dll")]
        public static extern bool GetCurrentWinUserName(ref byte str);

        /// <summary>
        /// The path is marshalled as a pointer to a UTF-16 string, and the I1 return reads a
        /// one-byte boolean.
        /// </summary>
        [DllImport("SmartAudioUITrans.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool DeleteTargetFile([MarshalAs(UnmanagedType.LPWStr)] string path);

        [DllImport("SmartAudioUITrans.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetCurUserRegistInt(
            [MarshalAs(UnmanagedType.LPWStr)] string path,
            [MarshalAs(UnmanagedType.LPWStr)] string item,
            ref int value);

        [DllImport("SmartAudioUITrans.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetCurUserRegistInt(
            [MarshalAs(UnmanagedType.LPWStr)] string path,
            [MarshalAs(UnmanagedType.LPWStr)] string item,
            int value);

        /// <summary>
        /// The array is marshalled as a pointer with a declared size of MAX_NAME, while the
        /// separate length argument defaults to 256.
        /// </summary>
        [DllImport("SmartAudioUITrans.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetCurUserRegistValue(
            [MarshalAs(UnmanagedType.LPWStr)] string path,
            [MarshalAs(UnmanagedType.LPWStr)] string item,
            [MarshalAs(UnmanagedType.LPArray, SizeConst = MAX_NAME)] byte[] value,
            int length = 256);

        [DllImport("SmartAudioUITrans.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetCurUserRegistValue(
            [MarshalAs(UnmanagedType.LPWStr)] string path,
            [MarshalAs(UnmanagedType.LPWStr)] string item,
            [MarshalAs(UnmanagedType.LPArray, SizeConst = MAX_NAME)] byte[] value,
            int length = 256);

        [DllImport("SmartAudioUITrans.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetBasicServiceVersion(
            [MarshalAs(UnmanagedType.LPArray, SizeConst = MAX_NAME)] byte[] value,
            int length = MAX_NAME);

        /// <summary>
        /// Every registry wrapper in this class reads or writes a named value under this single key
        /// path.
        /// </summary>
        private const string registPath = "\\Software\\Galvorio\\PCManager\\RaldeTro\\setting";

        public string GetSmartAudioMediaSavePath()
        {
            byte[] buffer = new byte[MAX_NAME];
            if (buffer == null)
            {
                return "";
            }

            // On success the native call has written the path into buffer, starting at its first
            // byte.
            bool isSucess = GetSmartAudioMediaPath(ref buffer[0]);
            if (!isSucess)
            {
                Logger.Error("GetSmartAudioMediaSavePath Failed");
                return "";
            }

            // Decodes all MAX_NAME bytes with the system default code page, removes every NUL
            // character (the unused zeroed tail among them) and appends a backslash, so a file
            // name can be concatenated directly; the bytes "D:\Rec" followed by zeros give
            // "D:\Rec\".
            string outPath = Encoding.Default.GetString(buffer, 0, buffer.Length).Replace("\0", "") + "\\";
            return outPath;
        }

        public string GetSmartAudioCurWinUserName()
        {
            byte[] buffer = new byte[MAX_NAME];
            if (buffer == null)
            {
                return "";
            }

            bool isSucess = GetCurrentWinUserName(ref buffer[0]);
            if (!isSucess)
            {
                Logger.Error("GetCurrentWinUserName Failed");
                return "";
            }

            string userName = Encoding.Default.GetString(buffer, 0, buffer.Length).Replace("\0", "") + "\\";
            return userName;
        }

        public string GetSmartAudioTextSavePath()
        {
            byte[] buffer = new byte[MAX_NAME];
            if (buffer == null)
            {
                return "";
            }

            bool isSucess = GetSmartAudioTextPath( ref buffer[0]);
            if (!isSucess)
            {
                Logger.Error("GetSmartAudioTextPath Failed");
                return "";
            }

            string outPath = Encoding.Default.GetString(buffer, 0, buffer.Length).Replace("\0", "") + "\\";
            return outPath;
        }
        public bool CreateSmartAudioRootPath()
        {

            // Passes on the native result unchanged and only adds a log line when it is false.
            bool isSucess = CreateSmartAudioPath();
            if (!isSucess)
            {
                Logger.Error("CreateSmartAudioPath Failed");
                return false;
            }
            return true;
        }

        public bool DeleteSmartAudioFile(string fileName)
        {
            // Logged at debug level only; the caller learns of a failure through the false return.
            bool isSucess = DeleteTargetFile(fileName);
            if (!isSucess)
            {
                Logger.Debug("DeleteSmartAudioFile " + fileName + " failed!");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 判断本机是否连上网络
        /// </summary>
        public bool IsConnectInternet()
        {
            // Only the boolean return is used. It reports whether the system sees a configured
            // connection, not whether any particular server can be reached.
            int Description = 0;
            return InternetGetConnectedState(Description, 0);
        }

        /// <summary>
        /// 设置注册表音频转写模式value = 0为离线，value = 1为在线
        /// </summary>
        public static void SetCurUserModeRegistInt(int value)
        {
            // The native boolean is discarded here and in every wrapper below, so callers cannot
            // tell whether the value was written.
            SetCurUserRegistInt(registPath, "smartAudioMode", value);
        }

        /// <summary>
        /// 获取注册表音频转写模式value = 0为离线，value = 1为在线
        /// </summary>
        public static void GetCurUserModeRegistInt(ref int value)
        {
            // The caller's variable goes straight to the native call and no success flag comes
            // back, so callers should set a default before calling.
            GetCurUserRegistInt(registPath, "smartAudioMode",ref value);
        }

        /// <summary>
        /// 设置注册表隐私声明
        /// value = 0为未同意，value = 1为同意
        /// </summary>
        public static void SetCurUserPrivacyRegistInt(int value)
        {
            SetCurUserRegistInt(registPath, "AgreePrivacy", value);
        }

        /// <summary>
        /// 获取注册表隐私声明
        /// value = 0为未同意，value = 1为同意
        /// </summary>
        public static void GetCurUserPrivacyRegistInt(ref int value)
        {
            GetCurUserRegistInt(registPath, "AgreePrivacy",ref value);
        }

        /// <summary>
        /// Pairs with GetShowTipsAgainInt through the value name "TipsAgain".
        /// </summary>
        public static void SetShowTipsAgainInt(int value)
        {
            SetCurUserRegistInt(registPath, "TipsAgain",value);
        }

        /// <summary>
        /// 设置注册表ExperienceImprovement
        /// </summary>
        public static void SetCurUserExperienceImprovementRegistInt(int value)
        {
            // Same pattern as the other wrappers; "ExperienceImprovement" is read back by
            // GetCurUserExperienceImprovementRegistInt.
            SetCurUserRegistInt(registPath, "ExperienceImprovement", value);
        }

        /// <summary>
        /// 获取注册表ExperienceImprovement
        /// </summary>
        public static void GetCurUserExperienceImprovementRegistInt(ref int value)
        {
            GetCurUserRegistInt(registPath, "ExperienceImprovement", ref value);
        }

        public static void GetShowTipsAgainInt(ref int value)
        {
            GetCurUserRegistInt(registPath, "TipsAgain",ref value);
        }

        /// <summary>
        /// 获取注册表SummaryGuidance
        /// </summary>
        public static void GetCurUserSummaryGuidanceInt(ref int value)
        {
            GetCurUserRegistInt(registPath, "SummaryGuidance", ref value);
        }

        /// <summary>
        /// 设置注册表SummaryGuidance
        /// </summary>
        public static void SetCurUserSummaryGuidanceInt(int value)
        {
            SetCurUserRegistInt(registPath, "SummaryGuidance", value);
        }
        /// <summary>
        /// 获取4麦设备弹出框
        /// </summary>
        public static void GetCurUserFourMicDevicePopupShowTimesInt(ref int value)
        {
            // Holds a count that SetCurUserFourMicDevicePopupShowTimesInt writes under the same
            // value name.
            GetCurUserRegistInt(registPath, "FourMicDevicePopupShowTimes", ref value);
        }

        /// <summary>
        /// 设置4麦设备弹出框
        /// </summary>
        public static void SetCurUserFourMicDevicePopupShowTimesInt(int value)
        {
            SetCurUserRegistInt(registPath, "FourMicDevicePopupShowTimes", value);
        }

        /// <summary>
        /// 获取上次欢迎卡片显示的版本号
        /// </summary>
        public static void GetCurUserWelcomeCardInt(ref int value)
        {
            GetCurUserRegistInt(registPath, "WelcomeCard", ref value);
        }

        /// <summary>
        /// 设置当前欢迎卡片显示的版本号
        /// </summary>
        public static void SetCurUserWelcomeCardInt(int value)
        {
            SetCurUserRegistInt(registPath, "WelcomeCard", value);
        }

        //释放内存
        [DllImport("kernel32.dll", EntryPoint = "SetProcessWorkingSetSize")]
        public static extern int SetProcessWorkingSetSize(IntPtr process, IntPtr minSize, IntPtr maxSize);

        /// <summary>
        /// First forces a full collection and waits for pending finalizers, so objects released by
        /// finalizers can be reclaimed before the working set is trimmed.
        /// </summary>
        public void ClearMemory()
        {
            Logger.Warn("[ReleaseMemory] ClearMemory start.");

            GC.Collect();
            GC.WaitForPendingFinalizers();
            // The trim is limited to NT-family Windows, where SetProcessWorkingSetSize exists.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                Logger.Warn("[ReleaseMemory] PlatformID.Win32NT");
                // Passing -1 for both the minimum and the maximum asks Windows to remove as many
                // pages as possible from this process's working set.
                SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, new IntPtr(-1), new IntPtr(-1));
            }
        }


        /// <summary>
        /// BaseHelper has no instance fields, so every object of it behaves the same; this field
        /// just keeps one for reuse.
        /// </summary>
        private static BaseHelper instance;

        public static BaseHelper GetInstance()
        {
            // Created on the first call and returned unchanged on every later call.
            if (instance == null)
            {
                instance = new BaseHelper();
            }
            return instance;
        }

    }
}
