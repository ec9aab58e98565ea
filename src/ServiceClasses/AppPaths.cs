using System;
using System.IO;

namespace ExamCreator.ServiceClasses
{
    /// <summary>
    /// Where the program keeps its files: a folder under the user's application data, with the
    /// licence, the settings, the cached keys and the temporary files. Directory paths end with a
    /// separator so callers can append a file name; ExecutableDirectory does not.
    /// </summary>
    public static class AppPaths
    {
        public static string AppDataDirectory { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ExamCreator") + Path.DirectorySeparatorChar;

        public static string TempDirectory { get; } = AppDataDirectory + "temp" + Path.DirectorySeparatorChar;

        public static string KeysDirectory { get; } = AppDataDirectory + "keys" + Path.DirectorySeparatorChar;

        public static string ExecutableDirectory { get; } = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

        public static string ResourcesDirectory { get; } = Path.Combine(ExecutableDirectory, "resources");

        public static string AppFilePath { get; } = AppDataDirectory + "license.dat";

        public static string ConfigFilePath { get; set; } = AppDataDirectory + "settings.json";

        public static string GetTempFilePath(string fileName)
        {
            return Path.Combine(TempDirectory, fileName);
        }

        public static string GetAppDataPath(string fileName)
        {
            return Path.Combine(AppDataDirectory, fileName);
        }

        public static string GetKeysPath(string publicKey)
        {
            return Path.Combine(KeysDirectory, publicKey);
        }

        public static void EnsureDirectories()
        {
            Directory.CreateDirectory(AppDataDirectory);
            Directory.CreateDirectory(TempDirectory);
            Directory.CreateDirectory(KeysDirectory);
        }
    }
}
