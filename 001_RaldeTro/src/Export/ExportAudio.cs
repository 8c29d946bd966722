/*
 * Handles the AUDIO export: it checks the request and the first input path, then either copies the
 * source file or re-encodes it, and finally opens Explorer with the output file selected. Only the
 * first entry of inputFilePaths is used; any further entries are ignored. Every failure is
 * returned as ERR_INVALID_PARAM, with validation failures logged as errors and exceptions logged
 * at debug level.
 */
using RaldeTro.Common;
using NAudio.Wave;
using NAudio.Wave.Compression;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace RaldeTro.Export
{
    /// <summary>
    /// Has no fields, so one instance can serve any number of calls.
    /// </summary>
    internal class ExportAudio : IExport
    {
        public override ExportErr ExportFile(ExportParam param, List<string> inputFilePaths, string outFilePath)
        {
            ExportErr ret = ExportErr.ERR_OK;
            if (param.ExportType != ExportTypes.AUDIO)
            {
                ret = ExportErr.ERR_INVALID_PARAM;
                Logger.Error("[Export] in Audio mode, the export type must be AUDIO\r\n");
                return ret;
            }

            if (inputFilePaths == null || inputFilePaths.Count == 0 || string.IsNullOrEmpty(inputFilePaths[0])
                || string.IsNullOrEmpty(outFilePath))
            {
                ret = ExportErr.ERR_INVALID_PARAM;
                Logger.Error("[Export] in Audio mode, the path is null or empty \r\n");
                return ret;
            }

            if (!File.Exists(inputFilePaths[0]))
            {
                ret = ExportErr.ERR_INVALID_PARAM;
                Logger.Error("[Export] in Audio mode, the input file is not exist\r\n");
                return ret;
            }
            try
            {
                // A path ending in ".mp3" is copied over an existing output. Other formats are
                // re-encoded to MP3 at 192000 bps through Media Foundation.
                if (inputFilePaths[0].EndsWith(".mp3"))
                {
                    FileInfo fileInfo = new FileInfo(inputFilePaths[0]);
                    fileInfo.CopyTo(outFilePath, true);
                }
                else
                {
                    // The suffix check is case-sensitive, so a name ending in ".MP3" is re-encoded
                    // here rather than copied.
                    using (MediaFoundationReader reader = new MediaFoundationReader(inputFilePaths[0]))
                    {
                        MediaFoundationEncoder.EncodeToMp3(reader, outFilePath, 192000);
                    }
                }

                // Reached only when the copy or the encoding did not throw; a failure to launch
                // Explorer also lands in the catch below.
                ProcessStartInfo startInfo = new ProcessStartInfo("explorer.exe");
                startInfo.Arguments = "/select,\"" + outFilePath + "\"";
                Process.Start(startInfo)?.Dispose();
            }
            catch (Exception e)
            {
                Logger.Debug("[Export] exprot audio file failed" + e.ToString() + "\r\n");
                ret = ExportErr.ERR_INVALID_PARAM;
            }
            return ret;
        }
    }
}
