/*
 * Shows the about box: on load it writes a version line from the running assembly and, depending
 * on the licence status from AppState, either the licence owner's name with a deactivate button or
 * an unregistered label. Deactivation asks for confirmation, validates the current activation
 * through LicenseManager and, only on a true result, resets the display, deactivates locally and
 * refreshes AppState. Escape or the close button dismiss the window, and the web-site label opens
 * the address held in the resources.
 */
namespace ExamCreator.Windows {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    
    
    /// <summary>
    /// AboutWindow
    /// </summary>
    public partial class AboutWindow : System.Windows.Window {
        
        /// <summary>
        /// AboutWindow
        /// </summary>
        public AboutWindow() {
            this.InitializeComponent();
        }
        
        private void CloseButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.Close();
        }
        
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            if ((System.Windows.Input.Key.Escape == e.Key)) {
                this.Close();
            }
        }
        
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            global::System.Version version = System.Reflection.AssemblyName.GetAssemblyName(System.Reflection.Assembly.GetExecutingAssembly().Location).Version;
            this.VersionText.Text = global::ExamCreator.ServiceClasses.TextUtilities.DecryptText("DvmyTmgg8loLjZyzQVBMxg==")+version.ToString();
            // RefreshLicenseStatus returns whether a licence is active; only then is the owner
            // name read and the deactivate button offered.
            if (global::ExamCreator.DataClass.AppState.Instance.RefreshLicenseStatus()) {
                this.LicenseStatusText.Text = global::ExamCreator.DataClass.LicenseManager.GetInstance().ActivationData.Activation.Owner.Name;
                this.DeactivateButton.Visibility = System.Windows.Visibility.Visible;
            }
            else {
                this.LicenseStatusText.Text = global::ExamCreator.Properties.Resources.TextUnregisteredVersion;
                this.DeactivateButton.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
        
        private void WebSite_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            global::ExamCreator.ServiceClasses.UiHelper.OpenUrl(global::ExamCreator.Properties.Resources.UrlWebSite);
        }
        
        private void DeactivateButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            // The catch below discards any exception from the prompt, validation or deactivation,
            // so a failure ends the handler with no message shown.
            try {
                if ((System.Windows.MessageBox.Show(global::ExamCreator.Properties.Resources.Question_DeactivateLicense, global::ExamCreator.Properties.Resources.AppName, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.Yes) == System.Windows.MessageBoxResult.Yes)) {
                    // Blocks until the validation task finishes; a null or false result leaves the
                    // licence and the display untouched.
                    bool? result = global::ExamCreator.DataClass.LicenseManager.ValidateAsync(global::ExamCreator.DataClass.LicenseManager.GetInstance().GetActivationId(), global::ExamCreator.DataClass.LicenseManager.GetInstance().ActivationData.Activation).Result;
                    if ((result.HasValue && result.Value)) {
                        this.LicenseStatusText.Text = global::ExamCreator.Properties.Resources.TextUnregisteredVersion;
                        this.DeactivateButton.Visibility = System.Windows.Visibility.Collapsed;
                        // AppState is refreshed after Deactivate so that its status, the same one
                        // Window_Loaded reads, matches the deactivated licence.
                        global::ExamCreator.DataClass.LicenseManager.GetInstance().Deactivate();
                        global::ExamCreator.DataClass.AppState.Instance.RefreshLicenseStatus();
                    }
                }
            }
            catch (System.Exception
            ) {
            }
        }
    }
}
