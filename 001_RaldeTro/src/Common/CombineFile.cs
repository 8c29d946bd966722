/*
 * Merges chunk files into one by concatenating their bytes into a temporary file named after the
 * first chunk, then deletes every chunk and moves the temporary file onto the first chunk's path.
 * Besides Combine, the class offers helpers that insert text before a path's extension or replace
 * the extension, and a check for whether another handle holds a file open.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace RaldeTro.Common
{
    public class CombineFile
    {
        /// <summary>
        /// A 102400-byte copy buffer, reused for every chunk.
        /// </summary>
        private const int bufferSize = 1024 * 100;
        /// <summary>
        /// Returns false for an empty list, a missing chunk or a copy error; on false every chunk is
        /// left as it was.
        /// </summary>
        public static bool Combine(List<string> filePaths)
        {
            if (filePaths.Count <= 0)
            {
                Logger.Error("files count is zero");
                return false;
            }
            //获取第一个文件路径
            string firstFilePath = filePaths[0];
            // Every chunk is checked for existence before anything is written, so a missing chunk
            // returns false with nothing created or deleted.
            foreach(string path in filePaths)
            {
                if(!File.Exists(path))
                {
                    Logger.Debug("file is not exit :" + path);
                    return false;
                }
            }
            //拼接文件名
            string tempFilename = GetTempFilePath(firstFilePath, "fullName");

            //每次从流中读取的数组长度
            byte[] buffer = new byte[bufferSize];
            try
            {
                // FileMode.Create truncates any existing temporary file; a first chunk
                // "C:\r\a.wav" gives the target "C:\r\afullName.wav".
                using (FileStream combineStream = new FileStream(tempFilename, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    //读取流长度
                    int readLength = 0;
                    //声明一个流
                    FileStream readStream = null;
                    // The chunks are written in list order, so the order of filePaths is the byte
                    // order of the result.
                    for (int i = 0; i < filePaths.Count; i++)
                    {
                        //不断从每个文件流中读取
                        using (readStream = new FileStream(filePaths[i], FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                        {
                            // Read returns 0 at the end of a chunk, and only readLength bytes are
                            // written each time, so a short final block is not padded.
                            while ((readLength = readStream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                //写入合并流
                                combineStream.Write(buffer, 0, readLength);
                            }
                            //关闭该文件的流
                            readStream.Close();
                        }
                    }
                    combineStream.Flush();
                    combineStream.Close();
                }
            }
            catch (Exception e)
            {
                Logger.Debug("Concat Error:" + e.Message);
                return false;
            }
            // Reached only after the copy succeeded. Deleting the chunks first, the first chunk
            // included, frees its path so the move can take it.
            RemoveFiles(tempFilename, firstFilePath,filePaths);
            return true;
        }
        /// <summary>
        /// Inserts addStr just before the last dot: "rec.wav" with "fullName" becomes
        /// "recfullName.wav". Without a dot the index is -1 and Insert throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static string GetTempFilePath(string filePath,string addStr)
        {
            if(filePath == null)
            {
                Logger.Warn("GetTempFilePath firstFilePath is null");
                return null;
            }
            string path = filePath;
            int index = path.LastIndexOf(".");
            path = path.Insert(index, addStr);
            return path;
        }

        /// <summary>
        /// Keeps everything before the last dot and appends targetFormat verbatim, so it has to
        /// carry its own dot: "a.wav" with ".mp3" gives "a.mp3". Without a dot, Substring(0, -1)
        /// throws.
        /// </summary>
        public static string WavAndMp3FilePathToConvert(string filePath, string targetFormat)
        {
            if (filePath == null)
            {
                Logger.Warn("WavAndMp3FilePathToConvert firstFilePath is null");
                return null;
            }
            string path = filePath;
            int index = path.LastIndexOf(".");
            path = path.Substring(0, index);
            path += targetFormat;
            return path;
        }

        /// <summary>
        /// A missing file counts as not in use. FileShare.None makes the open fail while any other
        /// handle is open, and any exception, access denial included, is reported as in use.
        /// </summary>
        public static bool IsFileInUse(string fileName)
        {
            bool inUse = true;

            if (!File.Exists(fileName))
            {
                Logger.Debug("File not exists");
                return false;
            }

            FileStream fs = null;
            try
            {
                //以只读模式打开文件。打开成功则表明文件未被占用。
                fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.None);
                inUse = false;
                Logger.Debug("File is not be used");
            }
            catch (Exception ex)
            {
                Logger.Debug("File is be used" + ex.GetBaseException());
                inUse = true;
            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }

            return inUse;//true表示正在使用,false没有使用
        }
        /// <summary>
        /// Exceptions are only logged: a failed delete skips the remaining deletes and the move,
        /// while Combine still returns true.
        /// </summary>
        private static void RemoveFiles(string tempFilePath, string finalFilePath, List<string> filePaths)
        {
            try
            {
                foreach (string filePath in filePaths)
                {
                    File.Delete(filePath);
                }
                // The move happens only when the temporary file exists.
                if(File.Exists(tempFilePath))
                {
                    File.Move(tempFilePath, finalFilePath);
                }
            }
            catch (Exception e)
            {
                Logger.Debug("Delete or Move error:" + e.Message);
            }
        }
    }
}
