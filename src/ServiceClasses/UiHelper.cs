/*
 * Static UI helpers: open a URL through the shell, pick and load an image file, show the app's
 * windows owned by the main window, and two message-box prompts. Image loading re-encodes the
 * chosen file as PNG in memory, builds a frozen BitmapImage, and passes images whose DPI is not 96
 * through ImageHelper.CloneBitmapImage.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using ExamCreator.DataClass;
using System.Threading.Tasks;

namespace ExamCreator.ServiceClasses
{
    public class UiHelper
    {
        public static void OpenUrl(string url)
        {
            try
            {
                // If the shell start throws Win32Exception, Internet Explorer is tried with the
                // URL as its argument, and a second failure is ignored.
                Process.Start(url);
            }
            catch (Win32Exception)
            {
                try
                {
                    Process.Start("IExplore.exe", url);
                }
                catch (Win32Exception)
                {
                    // give up
                }
            }
        }

        public static BitmapImage PickImageFromFile()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.DefaultExt = TextUtilities.DecryptText("I0GzolzQqu5yD1ctUPPq0w==");
            dialog.Filter = Properties.Resources.DialogFilter_Images;

            // Cancelling the dialog returns false, so the method returns null.
            if (dialog.ShowDialog().Value)
            {
                // .Result blocks the calling UI thread until the load task ends, and it yields
                // null if loading failed.
                return LoadImageAsync(dialog.FileName).Result;
            }

            return null;
        }

        private static Task<BitmapImage> LoadImageAsync(string fileName)
        {
            return Task.Run(() =>
            {
                try
                {
                    // Decoding the file and re-encoding it as PNG into memory means the resulting
                    // image never holds the source file open.
                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(new Uri(fileName)));
                    using (MemoryStream stream = new MemoryStream())
                    {
                        encoder.Save(stream);
                        BitmapImage image = new BitmapImage();
                        image.BeginInit();
                        // OnLoad reads all pixel data during EndInit, so the stream can be
                        // disposed when the using block ends, and Freeze lets the image created on
                        // this pool thread be used on the UI thread.
                        image.CacheOption = BitmapCacheOption.OnLoad;
                        image.StreamSource = stream;
                        image.EndInit();
                        image.Freeze();

                        // DpiX is rounded first, so 95.9 rounds to 96 and the image is kept, while
                        // 72 leads to a clone.
                        if (Math.Round(image.DpiX, 0) != 96.0d)
                        {
                            return ImageHelper.CloneBitmapImage(image);
                        }

                        return image;
                    }
                }

                catch (Exception ex)
                {
                    RichTextHelper.LogException(ex);
                }
                // Failures are logged and the task yields null.
                return null;
            });
        }

        public static void ShowAboutWindow()
        {
            Windows.AboutWindow2 aboutWindow = new Windows.AboutWindow2();
            aboutWindow.Owner = Application.Current.MainWindow;
            // ShowDialog blocks until the window closes.
            aboutWindow.ShowDialog();
        }

        public static void ShowHelpWindow()
        {
            Windows.HelpWindow helpWindow = new Windows.HelpWindow();
            helpWindow.Owner = Application.Current.MainWindow;
            helpWindow.ShowDialog();
        }

        public static void ShowLicenseWindow()
        {
            Windows.MainWindow2 licenseWindow = new Windows.MainWindow2();
            licenseWindow.Owner = Application.Current.MainWindow;
            licenseWindow.ShowDialog();
        }

        internal static void ShowDemoNoticeWindow()
        {
            Windows.DocumentListWindow documentListWindow = new Windows.DocumentListWindow();
            documentListWindow.Owner = Application.Current.MainWindow;
            documentListWindow.ShowDialog();
        }

        internal static void ShowModelessWindow()
        {
            Windows.SearchWindow searchWindow = new Windows.SearchWindow();
            searchWindow.Owner = Application.Current.MainWindow;
            // Unlike the helpers above, Show returns immediately and leaves the window open
            // alongside the main window.
            searchWindow.Show();
        }
        
        /// <summary>
        /// Returns true, meaning stop, when the user answers No, and also requests cancellation of
        /// the worker; CancelAsync throws InvalidOperationException if the worker does not support
        /// cancellation. Yes returns false.
        /// </summary>
        public static bool ConfirmDemoFileOpen(BackgroundWorker worker)
        {
            if (MessageBoxResult.No == MessageBox.Show(Properties.Resources.Text_ErrorFileOpenInDemoMode, Properties.Resources.AppName, MessageBoxButton.YesNo, MessageBoxImage.Exclamation))
            {
                worker.CancelAsync();
                return true;
            }
            return false;
        }
        
        public static void ShowOldVersionWarning()
        {
            // The source is cleared before the prompt, whichever answer follows.
            AppState.Instance.SetSource(null, 0);
            if (MessageBoxResult.Yes == MessageBox.Show(Properties.Resources.Text_ErrorOldAppVersion, Properties.Resources.AppName, MessageBoxButton.YesNo, MessageBoxImage.Error))
            {
                OpenUrl(Properties.Resources.UrlDownload);
            }
        }
    }
}
