/*
 * Keeps the local license state and handles activation requests to the licensing server. Load
 * reads the file at LicenseFilePath, decrypts it with a key built from the current user name,
 * parses a StoredLicense and drops it when its machine name differs from this computer's.
 * ActivateAsync posts the key, fetches the new activation's details through FetchActivationAsync,
 * then encrypts and writes the file that Load reads. ServerUrl and LicenseFilePath are static and
 * are read on every call, so they must be set before GetInstance or any request. Network methods
 * return null or a status instead of throwing.
 */
using ExamCreator.ServiceClasses;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Threading.Tasks;

namespace ExamCreator.DataClass
{
    public class LicenseManager
    {
        /// <summary>
        /// Read by Load, Deactivate and ActivateAsync. With an empty path, File.Exists returns
        /// false, so Load leaves no activation.
        /// </summary>
        public static string LicenseFilePath = "";

        /// <summary>
        /// Every request URL is this value followed directly by decrypted fragments.
        /// </summary>
        public static string ServerUrl = "";

        /// <summary>
        /// Null when no file was read, decryption or parsing failed, or the stored machine name
        /// differs from this machine's.
        /// </summary>
        public StoredLicense ActivationData = null;

        private static LicenseManager instance = null;



        /// <summary>
        /// Creates the shared instance and runs Load only on the first call. Later calls return it
        /// without reloading, though IsActivated reloads on each read.
        /// </summary>
        public static LicenseManager GetInstance()
        {
            if (instance == null)
            {
                instance = new LicenseManager();
                instance.Load();
            }

            return instance;
        }

        public DateTime? ActivationDate
        {
            get
            {
                // An EndDate of 0 means no date. Otherwise it is Unix epoch milliseconds: 86400000
                // gives 2 January 1970 00:00, and the returned DateTime holds that UTC clock time
                // with Unspecified kind.
                if (ActivationData == null || ActivationData.Activation.EndDate==0) return null;
                var dateTimeOffset = DateTimeOffset.FromUnixTimeMilliseconds(ActivationData.Activation.EndDate);
                return dateTimeOffset.DateTime;
            }
        }

        /// <summary>
        /// Returns the empty Guid's string form when nothing is loaded, so callers always get
        /// GUID-formatted text.
        /// </summary>
        public string GetActivationId()
        {
            if (ActivationData != null)
            {
                return ActivationData.ActivationId.ToString();
            }
            else
            {
                Guid empty = Guid.Empty;
                return empty.ToString();
            }
        }

        /// <summary>
        /// Uses the same fallback as GetActivationId, but the id's string form goes through
        /// ImageUtility.ComputeMd5Hex before it is returned.
        /// </summary>
        public string GetEncryptedActivationId()
        {
            if (ActivationData != null)
            {
                return ImageUtility.ComputeMd5Hex(ActivationData.ActivationId.ToString());
            }
            else
            {
                Guid empty = Guid.Empty;
                return ImageUtility.ComputeMd5Hex(empty.ToString());
            }
        }

        public LicenseManager Load()
        {
            // Clears first so that any failure below leaves ActivationData null. Every exception,
            // including decryption and JSON errors, is swallowed.
            ClearActivation();
            try
            {
                if (File.Exists(LicenseFilePath))
                {
                    var data = "";

                    using (var sr = new StreamReader(LicenseFilePath))
                    {
                        data = sr.ReadToEnd();
                    }

                    {
                        // ActivateAsync derives the key the same way when writing, so the user
                        // name at load time must match the one at write time.
                        var password_salt = System.Environment.UserName;

                        var salt = TextUtilities.RepeatToLength(password_salt, 16);

                        ActivationData = JsonConvert.DeserializeObject<StoredLicense>(StringCipher.Decrypt(data, salt));

                        if (ActivationData != null)
                        {
                            // The machine name inside the fetched LicenseInfo must equal this
                            // computer's name, or the loaded license is discarded.
                            if (System.Environment.MachineName!=ActivationData.Activation.MachineName) ActivationData = null;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return this;
        }

        /// <summary>
        /// Reloads the file on each read, so a deleted or replaced license file takes effect at
        /// once. Reading this property also replaces ActivationData.
        /// </summary>
        public bool IsActivated
        {
            get
            {
                Load();
                return ActivationData != null;
            }
        }

        private void ClearActivation()
        {
            ActivationData = null;
        }

        /// <summary>
        /// Clears the in-memory state and removes the file, so the next Load also finds nothing.
        /// </summary>
        public void Deactivate()
        {
            ClearActivation();
            FileSystemHelper.DeleteFile(LicenseFilePath);
        }

        /// <summary>
        /// Runs the GET inside a thread-pool task and waits on its result there. Returns null on a
        /// network error, an unparsable body, or a response whose Success is false.
        /// </summary>
        public static Task<LicenseInfo> FetchActivationAsync(Guid Id)
        {
            return Task.Run(() =>
            {
                try
                {
                    var _http = new ApiClient("");

                    // The URL is ServerUrl, a decrypted fragment, the id in default Guid format,
                    // then a second decrypted fragment.
                    var url = ServerUrl + TextUtilities.DecryptText("Gg4J0/NqV6eGd3MOwaW41rjHuOj4UZlwTHa5suFW7Es=")
                        + Id.ToString()
                        + TextUtilities.DecryptText("FmgG2zFlSj711KsDbqeSgg==");

                    var data = _http.GetAsync(url, null).Result;

                    var response = JsonConvert.DeserializeObject<ApiResponse<LicenseInfo>>(data);

                    if (response != null && response.Success)
                    {
                        return response.Data;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message ?? "");
                }

                return null;
            });
        }

        /// <summary>
        /// On success, Data is read as the new activation id, its LicenseInfo is fetched, and the
        /// encrypted StoredLicense is written. On failure, the server's Error string is mapped to a
        /// status.
        /// </summary>
        public static Task<ActivationResult> ActivateAsync(string email, string licenseKey, string version, string appName)
        {
            return Task.Run(() =>
            {
                try
                {
                    var _http = new ApiClient("");

                    // Constructor order is app, email, key, version. The request also normalizes
                    // the key and email and adds this machine's name.
                    var post = new LicenseRequest(appName, email, licenseKey, version);

                    var url = ServerUrl + TextUtilities.DecryptText("Gg4J0/NqV6eGd3MOwaW41jfi7lj08XIWVEZK+aJ/FWw=");

                    var data = _http.PostBody(url, JsonConvert.SerializeObject(post));

                    // A null body from PostBody becomes status None, distinct from Unknown, which
                    // covers exceptions and unrecognized errors.
                    if (data == null)
                    {
                        return ActivationResult.Create(ActivationResult.ResultStatus.None);
                    }

                    // Parsed first with Object data only to read Success and Error. The same body
                    // is then parsed again with the type that fits the branch.
                    var response = JsonConvert.DeserializeObject<ApiResponse<Object>>(data);
                    if (response.Success)
                    {
                        var responseActivation = JsonConvert.DeserializeObject<ApiResponse<String>>(data);

                        if (!String.IsNullOrEmpty(responseActivation.Data))
                        {
                            // A malformed id makes new Guid throw, and the outer catch turns that
                            // into Unknown.
                            var activationId = new Guid(responseActivation.Data);
                            var password_salt = System.Environment.UserName;
                            var salt = TextUtilities.RepeatToLength(password_salt, 16);
                            // Waits for the fetch inside this task. If it yields null, no file is
                            // written and execution falls through to the final return null.
                            var activation = FetchActivationAsync(activationId).Result;

                            if (activation != null)
                            {
                                // Stores the user name, AppData folder and processor count next to
                                // the server data. Load checks only the machine name.
                                var data0 = JsonConvert.SerializeObject(new StoredLicense()
                                {
                                    ActivationId = activationId,
                                    Activation = activation,
                                    UserName = password_salt,
                                    AppData = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                    CpuCount = Environment.ProcessorCount
                                });

                                data0 = StringCipher.Encrypt(data0, salt);

                                // Creates the folder if missing, deletes any old file, then writes
                                // the new one. A path without a directory part skips all of this.
                                var file = System.IO.Path.GetDirectoryName(LicenseFilePath);
                                if (!string.IsNullOrEmpty(file))
                                {
                                    FileSystemHelper.CreateDirectoryIfMissing(file);

                                    FileSystemHelper.DeleteFile(LicenseFilePath);

                                    System.IO.File.WriteAllText(LicenseFilePath, data0);

                                    return ActivationResult.CreateActivated();
                                }
                            }
                        }
                    }
                    else
                    {
                        // Error strings are compared with decrypted constants. This one carries
                        // existing activation records in Data, which are returned with status
                        // Loaded.
                        if (TextUtilities.DecryptText("LxSUrRYcJ1rCKeUyooV8kozIBxzkzg+MiARe2SCEyZQ=") == response.Error)
                        {
                            var error = JsonConvert.DeserializeObject<ApiResponse<System.Collections.Generic.List<ActivationRecord>>>(data);
                            return ActivationResult.Create(ActivationResult.ResultStatus.Loaded, error.Data);
                        }
                        else
                        if (TextUtilities.DecryptText("gDKTfPYyHoY7LIS1jYksLA==") == response.Error)
                        {
                            return ActivationResult.Create(ActivationResult.ResultStatus.Invalid);
                        }
                        else
                        if (TextUtilities.DecryptText("ZJcF1okhTrt0JiIVDhaWlQ==") == response.Error)
                        {
                            return ActivationResult.Create(ActivationResult.ResultStatus.Rejected);
                        }
                        else
                        if (TextUtilities.DecryptText("qEQRLP4EHJ21h1pZyliUYJSK7Vk0AXGnp6JpZRKnhDc=") == response.Error)
                        {
                            return ActivationResult.Create(ActivationResult.ResultStatus.Rejected);
                        }
                        // Any other error text is printed to the console and reported as Unknown.
                        Console.WriteLine(response.Error);
                        return ActivationResult.Create(ActivationResult.ResultStatus.Unknown);
                    }
                }
                catch (Exception)
                {
                    return ActivationResult.Create(ActivationResult.ResultStatus.Unknown);
                }

                // Reached when Success was true but no file was written: Data was empty, the
                // fetched activation was null, or the path had no directory part.
                return null;
            });
        }

        /// <summary>
        /// Parses the string and delegates to the Guid overload. An unparsable or empty id yields
        /// null here, whereas the Guid overload returns false for an empty id.
        /// </summary>
        public static Task<bool?> ValidateAsync(string activationId, LicenseInfo licenseInfo)
        {
            return Task.Run(() =>
            {
                try
                {
                    Guid parsedId;
                    if (Guid.TryParse(activationId, out parsedId) && Guid.Empty != parsedId)
                    {
                        return ValidateAsync(parsedId, licenseInfo).Result;
                    }
                }
                catch
                {
                }

                return null;
            });
        }

        /// <summary>
        /// Returns false without any request for an empty id or a null licenseInfo. Otherwise it
        /// returns the parsed response's Data regardless of Success, or null on any exception.
        /// </summary>
        public static Task<bool?> ValidateAsync(Guid activationId, LicenseInfo licenseInfo)
        {
            return Task.Run(() =>
            {
                try
                {
                    if (Guid.Empty == activationId || licenseInfo == null)
                    {
                        return new bool?(false);
                    }

                    // Sends back the start date, machine name and version from the given
                    // LicenseInfo, with Platform fixed to windows.
                    var post = new ActivationRecord2()
                    {
                        Id = activationId,
                        Date = licenseInfo.StartDate,
                        Machine = licenseInfo.MachineName,
                        Version = licenseInfo.Version,
                        Platform = "windows",
                    };

                    var _http = new ApiClient("");

                    var url = ServerUrl + TextUtilities.DecryptText("61uk2CIr+RSBTYt73XwhzPXtzKjFge2gjzWh6uVEqIw=");

                    var data = _http.PostBody(url, JsonConvert.SerializeObject(post));

                    var response = JsonConvert.DeserializeObject<ApiResponse<bool>>(data);

                    if (response != null)
                    {
                        return new bool?(response.Data);
                    }
                }
                catch
                {
                }

                return null;
            });
        }

        /// <summary>
        /// Uses the ActivationData already loaded, without reloading. Returns null when nothing is
        /// loaded, the body is empty, an exception occurs, or Success is false.
        /// </summary>
        public Task<bool?> CheckStatusAsync()
        {
            return Task.Run(() =>
            {
                bool? result = null;

                try
                {
                    if (ActivationData != null)
                    {
                        var _http = new ApiClient("");

                        // Shares its leading fragment with FetchActivationAsync but ends with a
                        // different fragment.
                        var url = ServerUrl + TextUtilities.DecryptText("Gg4J0/NqV6eGd3MOwaW41rjHuOj4UZlwTHa5suFW7Es=")
                            + GetActivationId()
                            + TextUtilities.DecryptText("FbphP6AjAEgCsN9K63izZA==");

                        var data = _http.GetAsync(url, new System.Collections.Specialized.NameValueCollection()).Result;
                        if (!string.IsNullOrEmpty(data))
                        {
                            var response = JsonConvert.DeserializeObject<ApiResponse<bool>>(data);
                            if (response != null && response.Success)
                            {
                                result = new bool?(response.Data);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }

                return result;
            });
        }

        /// <summary>
        /// Synchronous: waits on GetAsync, which sits outside the try. Returns true only when the
        /// body is exactly OK; any other body, including null, gives false.
        /// </summary>
        public static bool IsServerReachable()
        {
            var _http = new ApiClient("");

            var url = ServerUrl + TextUtilities.DecryptText("C3MQScGmvX6JRgiqlKv8CXmN5ADCeiY36m/XI6HsWPc=");

            var parameters = new System.Collections.Specialized.NameValueCollection();

            // The current tick count, such as 638000000000000000, makes each request's query
            // unique.
            parameters.Add("d", DateTime.Now.Ticks.ToString());

            var data = _http.GetAsync(url, parameters).Result;

            try
            {
                if ("OK" == data)
                    return true;
            }
            catch
            {
            }

            return false;
        }
    }
}
