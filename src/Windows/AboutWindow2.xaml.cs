/*
 * Dialog whose buttons open the license window, open the order URL from resources, or close it.
 */
using ExamCreator.DataClass;
using ExamCreator.ServiceClasses;
using System.Windows;
using ExamCreator.Properties;

namespace ExamCreator.Windows
{
    /// <summary>
    /// 儻乕儔僣僕 cs 僼傽僀儖
    /// </summary>
    public partial class AboutWindow2 : Window
    {
        /// <summary>
        /// 僐儞僗僩儔僋僞
        /// </summary>
        public AboutWindow2()
        {
            InitializeComponent();
        }
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // The license status is refreshed only after ShowLicenseWindow returns, and this
            // window closes only when that refresh returns true; otherwise it stays open for
            // another attempt.
            UiHelper.ShowLicenseWindow();
            var state = AppState.Instance;
            var r = state.RefreshLicenseStatus();
            if(r) Close();
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            UiHelper.OpenUrl(Properties.Resources.UrlOrder);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
