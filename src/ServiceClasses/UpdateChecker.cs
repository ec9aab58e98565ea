/*
 * Asks a server for a different application release on a worker thread. The request URL joins
 * serverUrl, a fixed path and newPath. The JSON reply is parsed into a release record, which is
 * returned when its Name parses to a version other than currentVersion.
 */
using ExamCreator.DataClass;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace ExamCreator.ServiceClasses
{
    public class UpdateChecker
    {
        public static Task<ExamCreator.DataClass.ReleaseInfo> checkApplicationNewVersion(string serverUrl, string newPath, Version currentVersion)
        {
            return Task.Run(() =>
            {
                try
                {
                    ApiClient apiClient = new ApiClient("");
                    var response = apiClient.GetAsync(serverUrl + TextUtilities.DecryptText("t6Lp1wBXMR/5qG8Ac9cYLq/adhVWzF/wBmxky8GSXcE=") + newPath, null).Result;
                    if (!string.IsNullOrEmpty(response))
                    {
                        var result = JsonConvert.DeserializeObject<ExamCreator.DataClass.ApiResponse<ExamCreator.DataClass.ReleaseInfo>>(response);
                        if (result != null)
                        {
                            var latestVersion = new Version(result.Data.Name);
                            // Any difference counts, so a server version of 1.2 against a current
                            // version of 1.3 is also returned.
                            if (latestVersion != currentVersion)
                            {
                                return result.Data;
                            }
                        }
                    }

                }
                catch
                {

                }
                // Reached on an empty reply, a null parse, equal versions or any caught exception,
                // so the caller gets null in each of these cases.
                return null;
            });
        }
    }
}
