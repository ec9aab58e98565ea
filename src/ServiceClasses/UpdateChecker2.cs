/*
 * Checks for an update in the background: asks UpdateChecker for the latest release and compares
 * its version with that of the executing assembly. When the release is newer, it makes sure an
 * installer exe exists in the temp directory, downloading and unzipping an archive if none exists
 * yet. The result goes into AppState: IsBusy true, StatusText set to the installer path,
 * SearchText set to the version. When the release is not newer, it deletes installers whose names
 * start with the app code name.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;

namespace ExamCreator.ServiceClasses
{
    public class UpdateChecker2
    {
        /// <summary>
        /// Fire-and-forget: the task is not awaited and exceptions inside it are swallowed.
        /// </summary>
        public static void CheckForUpdate()
        {
            Task.Run(
                () =>
                    {
                        try
                        {
                            var release = UpdateChecker.checkApplicationNewVersion(Properties.Resources.PublicAPI, Properties.Resources.AppCodeName, AssemblyName.GetAssemblyName(Assembly.GetExecutingAssembly().Location).Version).Result;
                            if (release != null)
                            {
                                // release.Name must parse as a Version, such as "2.1.0"; otherwise
                                // the outer catch ends the check.
                                Version latestVersion = new Version(release.Name);
                                if (latestVersion > AssemblyName.GetAssemblyName(Assembly.GetExecutingAssembly().Location).Version)
                                {
                                    // Colons are replaced because Windows file names cannot
                                    // contain them, so code name "A:B" with release "2.1.0" gives
                                    // "A-B_2.1.0.exe".
                                    string installerPath = Path.Combine(AppPaths.TempDirectory, Properties.Resources.AppCodeName.Replace(":", "-") + "_" + release.Name + ".exe");

                                    FileSystemHelper.CreateDirectoryIfMissing(AppPaths.TempDirectory);

                                    // An installer already present from an earlier run is reported
                                    // without downloading again.
                                    if (File.Exists(installerPath))
                                    {
                                        DataClass.AppState.Instance.IsBusy = true;
                                        DataClass.AppState.Instance.StatusText = installerPath;
                                        DataClass.AppState.Instance.SearchText = latestVersion.ToString();
                                    }
                                    else
                                    {
                                        string zipPath = Path.Combine(AppPaths.TempDirectory, Properties.Resources.AppCodeName.Replace(":", "-") + "-update.zip");
                                        // DownloadFileAsync returns at once, and the handler runs
                                        // after the task has finished, so exceptions raised in the
                                        // handler are outside the outer catch.
                                        var client = new WebClient();
                                        client.DownloadFileCompleted += (sender, e) =>
                                        {
                                            client.Dispose();
                                            // A failed or cancelled download leaves no whole archive to unzip.
                                            if (e.Error != null || e.Cancelled) return;
                                            var extractedFiles = ZipHelper.UnzipFile(zipPath, AppPaths.TempDirectory);
                                            // Only the first extracted entry is moved to the
                                            // installer path, and FirstOrDefault gives null when
                                            // the archive is empty.
                                            var firstFile = extractedFiles.FirstOrDefault();
                                            if (!string.IsNullOrEmpty(firstFile))
                                            {
                                                FileSystemHelper.TryMoveFile(Path.Combine(AppPaths.TempDirectory, firstFile), installerPath);
                                            }
                                            // The archive is deleted whether or not a file was
                                            // moved.
                                            FileSystemHelper.DeleteFile(zipPath);

                                            DataClass.AppState.Instance.IsBusy = true;
                                            DataClass.AppState.Instance.StatusText = installerPath;
                                            DataClass.AppState.Instance.SearchText = latestVersion.ToString();
                                        };
                                        client.DownloadFileAsync(new Uri(release.Url), zipPath);
                                    }
                                }
                                else
                                {
                                    // The pattern "A-B*.exe" also matches installer names built
                                    // above; this branch also runs when the versions are equal.
                                    var oldInstallers = Directory.GetFiles(AppPaths.TempDirectory, Properties.Resources.AppCodeName.Replace(":", "-") + "*.exe");
                                    foreach (var oldInstaller in oldInstallers)
                                    {
                                        FileSystemHelper.DeleteFile(oldInstaller);
                                    }
                                }
                            }
                        }
                        catch
                        {
                        }
                    });
        }
    }
}
