/*
 * Wraps file and directory operations so that errors are swallowed instead of thrown. Create and
 * delete calls silently do nothing on failure, while the move and size calls report failure
 * through their return values. TryMoveFile uses DeleteFile and CreateDirectoryIfMissing to clear
 * the target and prepare its folder before moving.
 */
using System;
using System.IO;

namespace ExamCreator.ServiceClasses
{
    public class FileSystemHelper
    {
        /// <summary>
        /// Joins the ApplicationData folder, folderName and a suffix from TextUtilities.DecryptText
        /// with a backslash separator.
        /// </summary>
        public static string GetAppDataFilePath(string folderName)
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + folderName + TextUtilities.DecryptText("5VG7BmPI+3z9sRW5I/cVcQ==");
        }

        public static string TryGetDirectory(string folderName)
        {
        string appDataPath = AppPaths.GetTempFilePath(folderName);
            // Creation errors are ignored, so the existence check below decides the result. An
            // empty string means the directory is unavailable.
            CreateDirectoryIfMissing(appDataPath);

            if (Directory.Exists(appDataPath))
            {
                return appDataPath;
            }
            else
            {
                return "";
            }
        }

        public static void CreateDirectoryIfMissing(string path)
        {
            if(Directory.Exists(path)) return;
            try
            {
                Directory.CreateDirectory(path);
            }
            catch (Exception)
            {
                
            }
        }

        public static void DeleteDirectory(string path)
        {
            try
            {
                Directory.Delete(path, true);
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Returns false when the source is missing or when any step throws.
        /// </summary>
        public static bool TryMoveFile(string from, string to)
        {
            try
            {
                if (File.Exists(from))
                {
                    // The target is removed first because File.Move throws when the destination
                    // already exists.
                    DeleteFile(to);
                    CreateDirectoryIfMissing(Path.GetDirectoryName(to));
                    File.Move(from, to);
                    return true;
                }
            }
            catch (Exception)
            {
                
            }return false;
        }

        /// <summary>
        /// Returns 0 for a missing file, an unreadable file and an empty file alike.
        /// </summary>
        public static long GetFileSize(string path)
        {
            long size = 0;
            try
            {
                if (File.Exists(path))
                {
                    using (FileStream fs = File.Open(path, FileMode.Open, FileAccess.Read))
                    {
                        size = fs.Length;
                    }
                }
            }
            catch (Exception)
            {
                
            }

            return size;
        }
        public static void DeleteFile(string path)
        {
            try
            {
                File.Delete(path);
            }
            catch (Exception)
            {
                
            }
        }
    }
}
