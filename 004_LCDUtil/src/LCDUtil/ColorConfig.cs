/*
 * Keeps integer settings in a shared key=value text file. Each getter re-reads the whole file and
 * falls back to the caller's default. Each setter re-reads the file, replaces one key and rewrites
 * every line. No state is held in memory between calls, so the last writer wins.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace LCDUtil
{
    /// <summary>
    /// 颜色配置持久化存储：整型键值，跨次启动保留，其他组件读取同一文件
    /// </summary>
    public static class ColorConfig
    {
        /// <summary>
        /// 存储文件，每行一个 key=value
        /// </summary>
        public static string StorePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                                      "Comms", "HwLcdEnhancement", "ColorConfig.ini");

        public static int GetIsFirstAdjust(int defaultValue) { return Get("IsFirstAdjust", defaultValue); }
        public static void SetIsFirstAdjust(int value) { Set("IsFirstAdjust", value); }
        public static int GetIsEnableWhitePoint(int defaultValue) { return Get("IsEnableWhitePoint", defaultValue); }
        public static void SetIsEnableWhitePoint(int value) { Set("IsEnableWhitePoint", value); }
        public static int GetIsColorFieldFirstDefaultAdjust(int defaultValue) { return Get("IsColorFieldFirstDefaultAdjust", defaultValue); }
        public static void SetIsColorFieldFirstDefaultAdjust(int value) { Set("IsColorFieldFirstDefaultAdjust", value); }
        public static void SetCurrentColorFieldMode(int mode) { Set("CurrentColorFieldMode", mode); }
        public static void SetColorFieldSetType(int setType) { Set("ColorFieldSetType", setType); }
        public static void SetResetColorFieldMode(int mode) { Set("ResetColorFieldMode", mode); }

        /// <summary>
        /// Lines without exactly one '=' or with a non-integer value are skipped, so the next Set
        /// rewrites the file without them. If a key appears twice, the later line wins. A missing
        /// file gives an empty dictionary.
        /// </summary>
        private static Dictionary<string, int> Load()
        {
            Dictionary<string, int> values = new Dictionary<string, int>();
            if (File.Exists(StorePath))
            {
                foreach (string line in File.ReadAllLines(StorePath))
                {
                    string[] pair = line.Split('=');
                    int value;
                    if (pair.Length == 2 && int.TryParse(pair[1], out value))
                    {
                        values[pair[0]] = value;
                    }
                }
            }
            return values;
        }

        private static int Get(string key, int defaultValue)
        {
            int value;
            return Load().TryGetValue(key, out value) ? value : defaultValue;
        }

        private static void Set(string key, int value)
        {
            Dictionary<string, int> values = Load();
            values[key] = value;
            // The folder is created on the first write only. Load needs no folder because it
            // checks first that the file exists.
            Directory.CreateDirectory(Path.GetDirectoryName(StorePath));
            List<string> lines = new List<string>();
            // Keys already in the file keep their order and a new key is added at the end. The
            // tests compare the file line by line in that order.
            foreach (KeyValuePair<string, int> pair in values)
            {
                lines.Add(pair.Key + "=" + pair.Value);
            }
            File.WriteAllLines(StorePath, lines);
        }
    }
}
