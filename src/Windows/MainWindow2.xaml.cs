/*
 * Shows the current license state and lets the user activate or deactivate a license.
 * LicenseViewModel, the window's DataContext, loads the owner, expiration text and LicenseState
 * from AppState and LicenseManager. It also carries busy, editable, licensed and expired flags,
 * which the activate handler sets from an ActivationResult. Activation first checks the email and
 * key against regex patterns from resources, then waits on LicenseManager.ActivateAsync on the UI
 * thread. Deactivation asks for confirmation and deactivates only after a validation call returns
 * a value. Escape closes the window, and Return in either input box starts activation.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Security.Policy;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using ExamCreator.DataClass;
using ExamCreator.ServiceClasses;
using ExamCreator.Windows;
using Material.Icons;
using ExamCreator.ServiceClasses.PDF_Parsers;
using System.Windows.Media.Animation;

namespace ExamCreator.Windows
{
    /// <summary>
    /// Interaktionslogik für MainWindow2.xaml
    /// </summary>
    public partial class MainWindow2 : Window
    {
        /// <summary>
        /// LoadLicense sets LicenseState to 1 when a license is loaded and to 0 otherwise.
        /// ActivateButton_Click sets the four flags to report the outcome of an activation attempt.
        /// </summary>
        public class LicenseViewModel : ObservableObject
        {
            private String licensee = "";
            public String Licensee { get { return licensee; } set { setProperty(ref licensee, value); } }

            private String expirationText = "";
            public String ExpirationText { get { return expirationText; } set { setProperty(ref expirationText, value); } }

            private String email = "";
            public String Email { get { return email; } set { setProperty(ref email, value); } }

            private String licenseKey = "";
            public String LicenseKey { get { return licenseKey; } set { setProperty(ref licenseKey, value); } }


            private bool isBusy = false;
            public bool IsBusy { get { return isBusy; } set { setProperty(ref isBusy, value); } }

            private bool isEditable = false;
            public bool IsEditable { get { return isEditable; } set { setProperty(ref isEditable, value); } }

            private bool isLicensed = false;
            public bool IsLicensed { get { return isLicensed; } set { setProperty(ref isLicensed, value); } }

            private bool isExpired = false;
            public bool IsExpired { get { return isExpired; } set { setProperty(ref isExpired, value); } }

            private int licenseState = 0;
            public int LicenseState { get { return licenseState; } set { setProperty(ref licenseState, value); } }

            /// <summary>
            /// The empty checks come first because Regex.IsMatch throws ArgumentNullException on a
            /// null input. Both fields must be non-empty and must match their resource pattern.
            /// </summary>
            public Boolean Validate()
            {
                if (string.IsNullOrEmpty(Email)) return false;
                if (string.IsNullOrEmpty(LicenseKey)) return false;
                if (!Regex.IsMatch(LicenseKey, Properties.Resources.Regex_Key)) return false;
                if (!Regex.IsMatch(Email, Properties.Resources.Regex_Email)) return false;
                return true;
            }

            public void LoadLicense()
            {
                Email = LicenseKey = "";
                if (AppState.Instance.RefreshLicenseStatus())
                {
                    LicenseState = 1;
                    Licensee = LicenseManager.GetInstance().ActivationData.Activation.Owner.Name + " (" + LicenseManager.GetInstance().ActivationData.Activation.Owner.Email + ")";
                    if (TextUtilities.DecryptText("/tB1ZLbhw+R0FoI+uHeWlA==") == LicenseManager.GetInstance().ActivationData.Activation.LicenseType)
                    {
                        ExpirationText = Properties.Resources.Text_ExpirationDateLifetime;
                    }
                    else if (TextUtilities.DecryptText("+/q9pCeRq96e5sP9wJb1vw==") == LicenseManager.GetInstance().ActivationData.Activation.LicenseType)
                    {
                        // EndDate is read as Unix milliseconds and shown as a long date in local
                        // time. For example, 86400000 is one day after the epoch, shown as 2
                        // January 1970 in UTC before the local offset is applied.
                        ExpirationText = DateTimeOffset.FromUnixTimeMilliseconds(LicenseManager.GetInstance().ActivationData.Activation.EndDate).LocalDateTime.ToLongDateString();
                    }
                }
                else
                {
                    Licensee = "";
                    ExpirationText = "";
                    LicenseState = 0;
                }
            }
        }

        public LicenseViewModel ViewModel { get; set; } = new LicenseViewModel();

        public MainWindow2()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.LoadLicense();

            // DataContext is assigned only after LoadLicense has filled the view model, so the
            // bindings pick up the loaded values when they first attach.
            this.DataContext = ViewModel;
        }

        private void ActivateButton_Click(object sender, RoutedEventArgs e)
        {
            // Invalid input returns without a message and without changing any flag.
            if (ViewModel.Validate() == false) return;

            // Clears the previous outcome flags so that only the flag for the new result is shown.
            ViewModel.IsExpired = ViewModel.IsLicensed = ViewModel.IsEditable = false;
            ViewModel.IsBusy = true;
           
            // Waits on the task with .Result on the UI thread. The version string comes from the
            // executing assembly's file metadata.
            ActivationResult result = LicenseManager.ActivateAsync(ViewModel.Email, ViewModel.LicenseKey, AssemblyName.GetAssemblyName(Assembly.GetExecutingAssembly().Location).Version.ToString(), Properties.Resources.AppCodeName).Result;
            if (result != null)
            {
                // A success with any status other than Activated changes nothing beyond the flags
                // cleared above.
                if (result.Success) 
                {
                    if (result.Status == ActivationResult.ResultStatus.Activated)
                    {
                        ViewModel.LoadLicense();
                    }
                }
                else
                {
                    // Invalid sets IsLicensed and Rejected sets IsExpired, and both make the
                    // inputs editable again. Loaded opens ActivationWindow as a child dialog with
                    // the returned items.
                    if (result.Status == ActivationResult.ResultStatus.Invalid)
                    {
                        ViewModel.IsLicensed = ViewModel.IsEditable = true;
                    }
                    else if (result.Status == ActivationResult.ResultStatus.Rejected)
                    {
                        ViewModel.IsExpired = ViewModel.IsEditable = true;
                    }
                    else if (result.Status == ActivationResult.ResultStatus.Loaded)
                    {
                        ActivationWindow requestLicenseDialog = new ActivationWindow();
                        requestLicenseDialog.Owner = this;
                        requestLicenseDialog.Items = result.Items;
                        requestLicenseDialog.ShowDialog();
                    }
                    else
                    {
                        Console.WriteLine("ERROR");
                    }
                }
            }
            // Reached whenever ActivateAsync returns, including when the result is null, so the
            // busy state is cleared on those paths.
            ViewModel.IsBusy = false;
        }

        private void DeactivateButton_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(Properties.Resources.Question_DeactivateLicense, Properties.Resources.AppName, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.Yes) == System.Windows.MessageBoxResult.Yes)
            {
                ViewModel.IsBusy = true;
                // Deactivation happens only when ValidateAsync yields a value. If the value is
                // null, the license stays and the view is not reloaded.
                if (LicenseManager.ValidateAsync(LicenseManager.GetInstance().GetActivationId(), LicenseManager.GetInstance().ActivationData.Activation).Result.HasValue)
                {
                    LicenseManager.GetInstance().Deactivate();
                    ViewModel.LoadLicense();
                }
                ViewModel.IsBusy = false;
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
            if (e.Key == Key.Return)
            {
                // Passes null event args, which ActivateButton_Click does not read.
                if (emailTextBox.IsFocused || keyTextBox.IsFocused) ActivateButton_Click(sender, null);
            }
        }

        private void LinkText_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Opens the decrypted target through the shell's default handler.
            Process.Start(TextUtilities.DecryptText("zZF2oAnT/aVqftbG5elQZefCyB4CVqYR5EjiI/Tv+OfGrEbgC6JwIKHw0JvPmse+"));
        }

        /// <summary>
        /// Escape is handled on both KeyDown and KeyUp. KeyDown sets DialogResult to false, which
        /// closes the window when it was opened with ShowDialog. Setting DialogResult throws
        /// InvalidOperationException if the window was opened with Show instead.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.DialogResult = false;
            }
        }
    }
}
