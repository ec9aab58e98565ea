/*
 * Collects feedback: the user picks one of four topic borders, whose Tag becomes TagName, enters a
 * title, an optional e-mail and a message, and sends. Sending packs these with the activation id,
 * product code name and assembly version into a ProductInfo and passes it to
 * LicenseChecker.IsLicenseValid. A true result thanks the user and closes the window; otherwise
 * the form stays open for another try. The first topic is selected and highlighted on load.
 */
namespace ExamCreator.Windows {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    
    
    /// <summary>
    /// HelpWindow
    /// </summary>
    public partial class HelpWindow : System.Windows.Window {

        /// <summary>
        /// HelpWindow
        /// </summary>
        public HelpWindow() {
            this.InitializeComponent();
        }

        /// <summary>
        /// Holds the Tag of the highlighted topic border; it becomes null when that Tag is not a
        /// string.
        /// </summary>
        public string TagName = "";

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            TagName = TopicBorderOne.Tag as string;
            TopicBorderOne.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.CornflowerBlue);
            // Pre-fills the e-mail box with the licence owner's e-mail, or leaves it empty when any
            // part of the activation data is missing.
            EmailTextBox.Text = ExamCreator.DataClass.LicenseManager.GetInstance().ActivationData?.Activation?.Owner?.Email ?? "";
        }
        
        private void TopicBorder_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            // Only Border senders are handled; any other sender leaves the current topic and
            // highlights unchanged.
            if (!(sender is System.Windows.Controls.Border bd)) return;
            TagName = bd.Tag as string;
            // All four borders are cleared before the clicked one is highlighted, so only the
            // clicked border shows the highlight.
            TopicBorderOne.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
            TopicBorderTwo.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
            TopicBorderThree.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
            TopicBorderFour.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
            bd.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.CornflowerBlue);
        }
        
        private void Window_KeyUp(object sender, System.Windows.Input.KeyEventArgs e) {
            if(e.Key==System.Windows.Input.Key.Escape)this.Close();
        }
        
        private void SendButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Only the title is required; the e-mail and message may be empty.
            if (string.IsNullOrEmpty(TitleTextBox.Text)) {
                System.Windows.MessageBox.Show(ExamCreator.Properties.Resources.ErrorFieldIsRequired.Replace("{{FIELD}}", "Title"), ExamCreator.Properties.Resources.AppName, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
            }
            else {
                SendButton.Content = ExamCreator.Properties.Resources.ButtonSending;
                // A non-blank e-mail goes on its own line above the message as "Email: " plus the
                // untrimmed text and a CRLF; a blank or whitespace-only e-mail leaves the message
                // as it is.
                string description = string.IsNullOrEmpty(EmailTextBox.Text.Trim()) ? MessageTextBox.Text : ("Email: " + EmailTextBox.Text + "\r\n" + MessageTextBox.Text);
                global::ExamCreator.DataClass.ProductInfo productInfo = new global::ExamCreator.DataClass.ProductInfo() {
                    Activation = global::ExamCreator.DataClass.LicenseManager.GetInstance().GetActivationId(),
                    Description = description,
                    TagItem = TagName,
                    Title = TitleTextBox.Text,
                    ProductCodeName = ExamCreator.Properties.Resources.AppCodeName,
                    ProductVersion = System.Reflection.AssemblyName.GetAssemblyName(System.Reflection.Assembly.GetExecutingAssembly().Location).Version.ToString()
                };
                if (global::ExamCreator.ServiceClasses.LicenseChecker.IsLicenseValid(productInfo)) {
                    System.Windows.MessageBox.Show(ExamCreator.Properties.Resources.MsgThankFeedback, ExamCreator.Properties.Resources.AppName, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    this.Close();
                }
                // The button label is restored on both paths, including after Close on success.
                SendButton.Content = ExamCreator.Properties.Resources.ButtonSend;
            }
        }
    }
}
