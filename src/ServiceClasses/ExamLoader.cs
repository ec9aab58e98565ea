/*
 * Resolves a KeyPair for a public key, first from an encrypted per-key file on disk and otherwise
 * from a server, and writes verified server results back to that file. LoadExam reads the file
 * named by AppPaths.GetKeysPath, decrypts it with the encrypted activation id and accepts it only
 * if KeyPair.Verify passes for the public key and signature. Otherwise it calls DownloadExam, and
 * saves the result through SaveExam when the license check passes again and the key verifies.
 * SaveExam uses the same path and cipher key that LoadExam reads back. LoadSavedExam posts to a
 * fixed endpoint and stores the result in AppState.Instance.SelectedExam.ApiKey.
 */
using System;
using System.Windows;
using System.IO;
using System.Threading.Tasks;
using ExamCreator.DataClass;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ExamCreator.ServiceClasses
{
    public class ExamLoader
    {
        /// <summary>
        /// Runs on a thread-pool task and yields null when neither the file nor the download gives
        /// a key; showErrors is only passed on to DownloadExam.
        /// </summary>
        public static Task<KeyPair> LoadExam(string publicKey, string signature, bool showErrors = true)
        {
            return Task.Run(() =>
            {
                KeyPair keyPair = null;
                try
                {
                    if (AppState.Instance.RefreshLicenseStatus())
                    {
                        if (File.Exists(AppPaths.GetKeysPath(publicKey)))
                        {
                            string privateKey = File.ReadAllText(AppPaths.GetKeysPath(publicKey));
                            // If decryption throws, privateKey keeps the raw file text, and that
                            // text is what Verify then checks.
                            try
                            {
                                privateKey = StringCipher.Decrypt(privateKey, LicenseManager.GetInstance().GetEncryptedActivationId());
                            }
                            catch
                            {
                            }
                            // A failed check leaves keyPair null, so the download branch below
                            // runs.
                            if (KeyPair.Verify(privateKey, publicKey, signature))
                                keyPair = new KeyPair(publicKey, privateKey);
                        }
                    }
                    // Reached when the license check fails, the key file is absent, or the stored
                    // key did not verify.
                    if (keyPair == null)
                    {
                        // .Result blocks this worker thread until the download task ends;
                        // DownloadExam catches its own exceptions and returns null.
                        keyPair = DownloadExam(publicKey, showErrors).Result;
                        // A downloaded key is returned even when it is not saved; only saving
                        // depends on the license check and verification.
                        if (keyPair != null && AppState.Instance.RefreshLicenseStatus())
                        {
                            if (KeyPair.Verify(keyPair.PrivateKey, publicKey, signature))
                            {
                                SaveExam(keyPair);
                            }
                        }
                    }
                }
                catch
                {
                }

                // Any exception above is swallowed, so the caller gets whatever keyPair held at
                // that point.
                return keyPair;
            });
        }

        /// <summary>
        /// Wait blocks the caller until the request and the assignment finish, so
        /// SelectedExam.ApiKey is set when this method returns.
        /// </summary>
        public static void LoadSavedExam()
        {
            Task.Run(() =>
            {
                ApiClient client = new ApiClient("");
                string response = client.PostBody(TextUtilities.DecryptText("NzLTEJeva9dLmJ/94u/seAHzM3aEpKMusv5s4WCnBgW2sElRwSOOEoKJ7goiHIbi"), "");

                // With no response, ApiKey is replaced by an empty KeyPair rather than keeping its
                // previous value.
                if (response == null)
                {
                    AppState.Instance.SelectedExam.ApiKey = new KeyPair();
                    return;
                }

                try
                {
                    AppState.Instance.SelectedExam.ApiKey = JsonConvert.DeserializeObject<KeyPair>(response);
                    // DeserializeObject can return null, and only a key with a non-empty
                    // PrivateKey is written to disk.
                    if (AppState.Instance.SelectedExam.ApiKey != null && !string.IsNullOrEmpty(AppState.Instance.SelectedExam.ApiKey.PrivateKey))
                        SaveExam(AppState.Instance.SelectedExam.ApiKey);
                }
                catch
                {
                    AppState.Instance.SelectedExam.ApiKey = new KeyPair();
                }
            }).Wait();
        }

        public static Task<KeyPair> DownloadExam(string publicKey, bool showErrors = true)
        {
            return Task.Run<KeyPair>(() =>
            {
                try
                {
                    ApiClient client = new ApiClient("");
                    // The URL joins two decrypted fragments with the activation id and the public
                    // key.
                    string url = TextUtilities.DecryptText("NzLTEJeva9dLmJ/94u/seOSeSUFOydTvTBCzG3oLcwGAscR0CQ5pHYu88lojkFqc") + LicenseManager.GetInstance().GetActivationId() + TextUtilities.DecryptText("g8LkkmfCrwNprQSr6PD1lw==") + publicKey;
                    string response = client.GetAsync(url, null).Result;

                    // A null response is reported as a connection failure, and the message appears
                    // only when showErrors is true.
                    if (response == null)
                    {
                        if (showErrors)
                            MessageBox.Show(Properties.Resources.TextUnableToConnectToServer, Properties.Resources.AppName, MessageBoxButton.OK, MessageBoxImage.Error);

                        return null;
                    }

                    var keyPair = JsonConvert.DeserializeObject<KeyPair>(response);

                    return keyPair;
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and shown in a message box whatever showErrors is.
                    RichTextHelper.LogException(ex);
                    MessageBox.Show(ex.Message, Properties.Resources.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
                    return null;
                }
            });
        }

        /// <summary>
        /// Synchronous. The directory is created first because File.WriteAllText does not create
        /// missing folders, and any failure is ignored.
        /// </summary>
        public static void SaveExam(KeyPair keyPair)
        {
            try
            {
                FileSystemHelper.CreateDirectoryIfMissing(AppPaths.KeysDirectory);

                File.WriteAllText(AppPaths.GetKeysPath(keyPair.PublicKey),
                    StringCipher.Encrypt(keyPair.PrivateKey,
                    LicenseManager.GetInstance().GetEncryptedActivationId()));
            }
            catch
            {
            }
        }
    }
}
