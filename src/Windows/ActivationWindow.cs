/*
 * Lists activation records supplied by the caller and lets the user release the selected ones.
 * Each selected record is validated through LicenseManager on a worker thread, released records
 * are removed from the list, and the window closes itself once none remain. The caller fills Items
 * before the window loads, because Window_Loaded binds the list only then.
 */
namespace ExamCreator.Windows {
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    
    
    /// <summary>
    /// ActivationWindow
    /// </summary>
    public partial class ActivationWindow : System.Windows.Window {

        /// <summary>
        /// ActivationWindow
        /// </summary>
        public ActivationWindow() {            
            this.InitializeComponent();
        }
        
        public global::System.Collections.Generic.List<global::ExamCreator.DataClass.ActivationRecord> Items = new global::System.Collections.Generic.List<global::ExamCreator.DataClass.ActivationRecord>();
        
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            path.Visibility = System.Windows.Visibility.Hidden;
            // Clearing ItemsSource before reassigning it makes the list re-read Items, which as a
            // plain List raises no change notifications; the same pair follows each removal below.
            ItemsList.ItemsSource = null;
            ItemsList.ItemsSource = Items;
        }
        
        private void ActivateButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            path.Visibility = System.Windows.Visibility.Visible;
            // The selection is copied first because removing items and rebinding the list changes
            // SelectedItems while it would still be enumerated.
            List<global::ExamCreator.DataClass.ActivationRecord> selectedItems = new global::System.Collections.Generic.List<global::ExamCreator.DataClass.ActivationRecord>();
            foreach(ExamCreator.DataClass.ActivationRecord selectedItem in ItemsList.SelectedItems) {
                selectedItems.Add(selectedItem);
            }
            foreach(ExamCreator.DataClass.ActivationRecord item in selectedItems) {
                // Records are released one at a time, each call blocking until its task finishes.
                if ( ReleaseActivationAsync(item).Result ) 
                {
                    Items.Remove(item);
                    ItemsList.ItemsSource = null;
                    ItemsList.ItemsSource = Items;
                }
            }
            path.Visibility = System.Windows.Visibility.Hidden;
            if(Items.Count==0) this.Close();
        }
        
        /// <summary>
        /// Rebuilds a LicenseInfo from the record's timestamp, machine name and version and
        /// validates it with the record's id; any returned value, true or false, counts as
        /// released, while a null result or an exception gives false.
        /// </summary>
        private System.Threading.Tasks.Task<bool> ReleaseActivationAsync(global::ExamCreator.DataClass.ActivationRecord activationItem) {
            return System.Threading.Tasks.Task.Run(() => {
                try
                {
                    ExamCreator.DataClass.LicenseInfo activation = new ExamCreator.DataClass.LicenseInfo();
                    activation.StartDate = activationItem.UnixTimestamp;
                    activation.MachineName = activationItem.MachineName;
                    activation.Version = activationItem.Version;
                    if (ExamCreator.DataClass.LicenseManager.ValidateAsync(activationItem.Id, activation).Result.HasValue) { return true; }
                }
                catch { }
                return false;
            });
        }
        
        private void CloseButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            Close();
        }
    }
}
