/*
 * These tests cover the licence file and window settings. Both point the static paths at a temp
 * folder so that real user files are left alone.
 */
using System;
using System.IO;
using ExamCreator.DataClass;
using ExamCreator.ServiceClasses;
using Newtonsoft.Json;
using Xunit;

namespace ExamCreator.Tests
{
    public class LicenseTests
    {
        private static string TempFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "examcreator-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void LicenseManagerRefusesMissingUnreadableAndOtherMachineFilesAndDeactivateRemovesTheFile()
        {
            string folder = TempFolder();
            // The path is set before GetInstance so that the singleton reads the temp file.
            LicenseManager.LicenseFilePath = Path.Combine(folder, "license.dat");
            LicenseManager manager = LicenseManager.GetInstance();

            Assert.False(manager.IsActivated);

            // A file that cannot be decrypted or parsed must read as not activated rather than
            // throw.
            File.WriteAllText(LicenseManager.LicenseFilePath, "not a licence");
            Assert.False(manager.IsActivated);

            var stored = new StoredLicense { ActivationId = Guid.NewGuid() };
            stored.Activation.MachineName = "other-" + Environment.MachineName;
            // The user name, repeated to 16 characters, serves as the salt, matching what the
            // manager expects when it decrypts the file.
            string salt = TextUtilities.RepeatToLength(Environment.UserName, 16);
            File.WriteAllText(LicenseManager.LicenseFilePath, StringCipher.Encrypt(JsonConvert.SerializeObject(stored), salt));
            // Even a licence that decrypts correctly is refused when its machine name differs from
            // this machine.
            Assert.False(manager.IsActivated);
            // An unactivated manager reports Guid.Empty as its activation id.
            Assert.Equal(Guid.Empty.ToString(), manager.GetActivationId());

            manager.Deactivate();
            Assert.False(File.Exists(LicenseManager.LicenseFilePath));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void WindowStateSavedIsReadBackByLoadAll()
        {
            string folder = TempFolder();
            // The previous config path is restored in finally so that other tests keep the real
            // location.
            string previous = AppPaths.ConfigFilePath;
            AppPaths.ConfigFilePath = Path.Combine(folder, "settings.json");
            try
            {
                PrintSettings.WindowSettings.State = 1;
                PrintSettings.WindowSettings.SaveAll();
                // Resetting State to 0 before LoadAll proves that the value 1 came back from the
                // file.
                PrintSettings.WindowSettings.State = 0;
                PrintSettings.WindowSettings.LoadAll();
                Assert.Equal(1, PrintSettings.WindowSettings.State);
            }
            finally
            {
                AppPaths.ConfigFilePath = previous;
                Directory.Delete(folder, true);
            }
        }
    }
}
