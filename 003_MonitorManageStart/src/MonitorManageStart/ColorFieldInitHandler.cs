/*
 * Prepares the display color-field setting at startup when the feature is supported.
 * InitColorField first copies the ICC profiles and the check file from the executable's folder to
 * their destination and marks that copy as done. It then stores the set type and reset mode in
 * ColorConfig and takes one of two paths: reset to the reset mode after a display change, or a
 * one-time apply of the default mode. Both paths pass SetColorFieldMode the destination ICC path
 * for the mode and the copied check file path, and record the mode only when that call returns 0.
 */
using LCDUtil;
using Tools = LCDUtil.Tools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace MonitorManageStart
{
    class ColorFieldInitHandler
    {
        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetColorFieldMode(int mode, StringBuilder pIccFilePath, StringBuilder pIccCheckFilePath);

        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ReadBiosLutData3D(int mode);

        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int IsLcdChanged(int mode, int setType);

        /// <summary>
        /// Asks the native library to read BIOS LUT data for every listed mode except CF_NULL. A
        /// non-zero result is logged and the loop moves on to the next mode, while an exception
        /// ends the loop and is logged at debug level.
        /// </summary>
        private static void ReadBios3dLutData()
        {
            try
            {
                List<ColorFieldInfo> colorFileInfos = new List<ColorFieldInfo>();
                FeatureManager.GetColorFileInfo(ref colorFileInfos);
                foreach (var colorFileInfo in colorFileInfos)
                {
                    if (ColorFieldMode.CF_NULL != colorFileInfo.mode)
                    {
                        if (0 != ReadBiosLutData3D((int)colorFileInfo.mode))
                        {
                            Logger.LoggerError("ReadBiosLutData Failed!mode:" + colorFileInfo.mode);
                            continue;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LoggerDebug("ReadBios3dLutData Exception:" + e.Message);
            }
        }

        private static void UpdateIccFile()
        {
            try
            {
                // A flag of 1 means a previous start already copied the files, so the copying
                // repeats on each start until it succeeds once.
                int iccUpdateFlag = FeatureManager.GetIccUpdateFlag();
                if (1 == iccUpdateFlag)
                {
                    Logger.LoggerInfo("Icc File Already Updated.");
                    return;
                }

                List<ColorFieldInfo> colorFileInfos = new List<ColorFieldInfo>();
                bool isGetSuccess = FeatureManager.GetColorFileInfo(ref colorFileInfos);
                if (!isGetSuccess)
                {
                    Logger.LoggerError("GetColorFileInfo Failed!");
                    return;
                }

                if (colorFileInfos.Count <= 0)
                {
                    Logger.LoggerError("ColorFileInfo Empty!");
                    return;
                }

                //源目录
                String programPath = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;//获取工作目录
                String fileName = Path.GetFileName(programPath);//获取工作目录下的件名--XXXX.exe
                // Strips the file name and its preceding separator from the executable path:
                // C:\App\X.exe (12 chars) minus X.exe (5) minus 1 keeps 6 chars, giving C:\App.
                String workDir = programPath.Substring(0, programPath.Length - fileName.Length - 1);//获取工作目录文件夹

                Logger.LoggerDebug("Get work directory:" + workDir);

                String fullDestIccFileName = "";
                //复制icc文件
                foreach (ColorFieldInfo colorFileInfo in colorFileInfos)
                {
                    fullDestIccFileName = Tools.ColorFieldUtil.GetFullDestIccFileName(colorFileInfo.mode);
                    if (fullDestIccFileName.Equals(""))
                    {
                        Logger.LoggerError("fullDestIccFileName Error,mode:" + colorFileInfo.mode);
                        continue;
                    }

                    // workDir has no trailing separator, so iccFile is appended as is and has to
                    // begin with one; an existing destination file is overwritten.
                    File.Copy(workDir + colorFileInfo.iccFile, fullDestIccFileName, true);
                }

                //复制IccCheck文件
                String destIccCheckFile = FeatureManager.GetIccDestPath() + Path.GetFileName(FeatureManager.GetIccCheckFilePath());
                // The check file keeps its own file name and goes into the ICC destination folder,
                // which is joined by plain concatenation.
                File.Copy(workDir + FeatureManager.GetIccCheckFilePath(), destIccCheckFile, true);

                //更新成功
                FeatureManager.UpdateIccFlag(1);
            }
            catch (Exception e)
            {
                // Any failed copy lands here before the flag is written, so the whole copy is
                // tried again on the next start.
                Logger.LoggerError("UpdateIccFile Exception:" + e.Message);
            }
        }

        private static void HandleDisplayerChange()
        {
            Logger.LoggerInfo("LCD changed!");

            ColorFieldMode resetMode = FeatureManager.GetResetMode();

            StringBuilder strIccFilePath = new StringBuilder(Tools.ColorFieldUtil.GetFullDestIccFileName(resetMode));
            StringBuilder strIccCheckFilePath = new StringBuilder(FeatureManager.GetIccDestPath() + Path.GetFileName(FeatureManager.GetIccCheckFilePath()));
            // Only a 0 result counts as success and updates the stored current mode; the
            // first-install flag is left untouched on this path.
            if (0 == SetColorFieldMode((int)resetMode, strIccFilePath, strIccCheckFilePath))
            {
                ColorConfig.SetCurrentColorFieldMode((int)resetMode);
            }
        }

        private static void HandleFirstInstall()
        {
            // A stored 0 means the default mode was already applied once, so later starts return
            // here.
            if (0 == ColorConfig.GetIsColorFieldFirstDefaultAdjust(1))
                return;

            // Set type 1 reads the BIOS 3D LUT data before the default mode is applied.
            if (FeatureManager.GetColorFieldSetType() == 1)
            {
                ReadBios3dLutData();
            }

            ColorFieldMode defaultMode = FeatureManager.GetDefaultMode();

            StringBuilder strIccFilePath = new StringBuilder(Tools.ColorFieldUtil.GetFullDestIccFileName(defaultMode));
            StringBuilder strIccCheckFilePath = new StringBuilder(FeatureManager.GetIccDestPath() + Path.GetFileName(FeatureManager.GetIccCheckFilePath()));
            // The flag is cleared only on success, so a failed apply is retried on the next start.
            if (0 == SetColorFieldMode((int)defaultMode, strIccFilePath, strIccCheckFilePath))
            {
                ColorConfig.SetCurrentColorFieldMode((int)defaultMode);
                ColorConfig.SetIsColorFieldFirstDefaultAdjust(0);
            }
        }

        public static void InitColorField()
        {
            if (!FeatureManager.IsSupportColorField())
                return;

            // Runs before either path so that the ICC files SetColorFieldMode is pointed at are
            // already in place.
            UpdateIccFile();

            int setType = FeatureManager.GetColorFieldSetType();
            ColorConfig.SetColorFieldSetType(setType);

            //获取显示模式
            ColorFieldMode resetMode = FeatureManager.GetResetMode();
            ColorConfig.SetResetColorFieldMode((int)resetMode);

            //更换屏幕时重置Icc文件到显卡驱动
            if (FeatureManager.GetIsPreventChangeDisplayer() && (0 == IsLcdChanged((int)resetMode, setType)))
            {
                // Reached only when display-change prevention is on and IsLcdChanged returns 0.
                // The && keeps IsLcdChanged from being called otherwise, and the return skips the
                // first-install step.
                HandleDisplayerChange();
                return;
            }

            //安装时设置Icc文件到显卡驱动
            HandleFirstInstall();
        }
    }
}
