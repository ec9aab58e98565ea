/*
 * Hosts the main editor window: it wires toolbar, shortcut and menu handlers to the shared
 * DataClass.AppState singleton, which holds the selected exam, the selected item and license
 * state. On load it picks a startup path from the command line. It either imports a file, opens
 * one through the App importer, or creates a default exam, and then registers shortcuts and starts
 * the update check. A change of selection in AppState raises ContentChanged, and
 * AppState_ContentChanged swaps the matching editor control into EditorGrid; Navigate and
 * CreateItem move or extend the selection through that same state. Formatting handlers act on
 * whichever RichTextBox has focus in the window, and several flag it through its Tag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace ExamCreator
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            // The window registers itself in AppState and subscribes to ContentChanged here,
            // before MainWindow_Loaded selects the first exam, so that first selection already
            // reaches AppState_ContentChanged.
            this.InitializeComponent();

            DataClass.AppState.Instance.MainWindow = this;
            DataClass.AppState.Instance.ContentChanged += AppState_ContentChanged;
            // Toolbar actions arrive as command strings such as "NEW_QUESTION" and are dispatched
            // by CreateItem.
            examToolbar.onAction += CreateItem;
            DataClass.AppState.Instance.RefreshLicenseStatus();

            var trayNotifier = new ServiceClasses.TrayNotifier();
            trayNotifier.CheckForCoupon();
        }

        /// <summary>
        /// The running application object, cast to this app's App type so its Importer,
        /// StartupArguments, IsReady and UserMessage members can be reached.
        /// </summary>
        public static App CurrentApp => (App)Application.Current;


        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Called directly with null arguments so the caption buttons and margins match the
            // initial window state; the handler reads only this.WindowState.
            this.MainWindow_StateChanged(null, null);

            // コマンドライン引数処理
            var arguments = Environment.GetCommandLineArgs();
            // Two entries means the executable path plus exactly one argument; with none or
            // several, this branch is skipped.
            if (2 == arguments.Length)
            {
                // The DecryptText result is compared with the argument's extension exactly, case
                // included, and the file must exist; otherwise control falls through to the normal
                // startup below.
                if (ServiceClasses.TextUtilities.DecryptText("hYdrrhUQAebFdlV0okRrEw==") == Path.GetExtension(arguments[1]) && File.Exists(arguments[1]))
                {
                    // A default exam and an empty KeyPair profile are set up and selected first,
                    // so the import window has a target exam to fill.
                    DataClass.AppState.Instance.SelectedExam = ServiceClasses.ExamFactory.CreateDefaultExam();
                    DataClass.AppState.Instance.Profile = new DataClass.KeyPair();
                    DataClass.AppState.Instance.ReplaceSelection(DataClass.AppState.Instance.SelectedExam);
                    Windows.ImportProgressWindow importWindow = new Windows.ImportProgressWindow(DataClass.AppState.Instance.SelectedExam, arguments[1]);
                    importWindow.Owner = this;
                    importWindow.ShowDialog();

                    // This branch returns early, so restoring the saved window state, the
                    // shortcuts, the update check and the license verification below are all
                    // skipped on this path.
                    CurrentApp.IsReady = true;
                    // Path.Combine returns arguments[1] unchanged when it is already absolute; a
                    // relative "a.b" becomes the current directory joined with "a.b".
                    CurrentApp.UserMessage = Path.Combine(Directory.GetCurrentDirectory(), arguments[1]);
                    UpdateTitle();
                    return;
                }
            }

            // The stored number is cast straight to the WPF WindowState enum, where 0 is Normal, 1
            // Minimized and 2 Maximized; MaximizeButton_Click and RestoreButton_Click store 2 and
            // 0.
            WindowState = (WindowState)DataClass.PrintSettings.WindowSettings.State;

            // StartupArguments is tested against two different DecryptText results. Each branch
            // creates an empty Exam2 with a new Guid and hands the file to the importer; a failed
            // license refresh only shows the About window and does not stop the open.
            if (File.Exists(CurrentApp.StartupArguments) && ServiceClasses.TextUtilities.DecryptText("66MTyDZFrPi9I6pDai6kkg==") == Path.GetExtension(CurrentApp.StartupArguments))
            {
                if (!DataClass.AppState.Instance.RefreshLicenseStatus())
                {
                    ServiceClasses.UiHelper.ShowAboutWindow();
                }

                DataClass.AppState.Instance.SelectedExam = new DataClass.Exam2(true) { Id = Guid.NewGuid() };
                CurrentApp.Importer.OpenFile(CurrentApp.StartupArguments);
            }
            else if (File.Exists(CurrentApp.StartupArguments) && ServiceClasses.TextUtilities.DecryptText("60Nv3Ho07riIAOU86jBOWw==") == Path.GetExtension(CurrentApp.StartupArguments))
            {
                if (!DataClass.AppState.Instance.RefreshLicenseStatus())
                {
                    ServiceClasses.UiHelper.ShowAboutWindow();
                }

                // The exam is marked dirty and given a name in the current directory: the base
                // name of arguments[1] plus ".vcex", so "quiz.x" becomes "quiz.vcex".
                DataClass.AppState.Instance.isDirty = true;
                DataClass.AppState.Instance.currentFileName = Path.Combine(Directory.GetCurrentDirectory(), Path.GetFileNameWithoutExtension(arguments[1]) + ".vcex");
                DataClass.AppState.Instance.SelectedExam = new DataClass.Exam2(true) { Id = Guid.NewGuid() };
                CurrentApp.Importer.OpenFile(CurrentApp.StartupArguments);
            }
            else
            {
                // With no recognized startup file, a default exam is created and selected, and
                // test mode is switched off.
                DataClass.AppState.Instance.SelectedExam = ServiceClasses.ExamFactory.CreateDefaultExam();
                DataClass.AppState.Instance.ReplaceSelection(DataClass.AppState.Instance.SelectedExam);
                DataClass.AppState.DisableTestMode();
            }

            // ショートカットキー登録
            this.RegisterShortcuts();

            // 更新確認
            ServiceClasses.UpdateChecker2.CheckForUpdate();

            // Called last, after the shortcuts are registered and the update check has been
            // started.
            DataClass.AppState.Instance.VerifyLicenseAsync();
        }

        /// <summary>
        /// Delegates to AppState.ReplaceSelection; Navigate uses it for PREVIOUS and NEXT, while
        /// FIRST and LAST assign SelectedItem directly.
        /// </summary>
        public void SelectItem(object item)
        {
            DataClass.AppState.Instance.ReplaceSelection(item);
        }
        private void MainWindow_KeyUp(object sender, KeyEventArgs e)
        {
            // F1 reaches HelpMenuItem_Click on key release with null event arguments, which that
            // handler does not read.
            if (Key.F1 == e.Key)
            {
                this.HelpMenuItem_Click(sender, null);
            }
        }
        
        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // While ShowHints is set, closing is always cancelled and AutoSave is switched on
            // instead; the save prompt below is then not reached.
            if (DataClass.AppState.Instance.ShowHints)
            {
                DataClass.AppState.Instance.AutoSave = true;
                e.Cancel = true;
                return;
            }

            // Keyboard.Focus(null) clears keyboard focus; if the element it returns is a
            // RichTextBox whose Tag the formatting handlers set to true, focus is cleared once
            // more.
            var richTextBox = Keyboard.Focus(null) as RichTextBox;
            if (null != richTextBox)
            {
                if (null != richTextBox.Tag && (bool)richTextBox.Tag)
                {
                    Keyboard.Focus(null);
                }
            }

            // Outside test mode the window closes without asking about unsaved changes.
            if (DataClass.AppState.Instance.IsTestMode)
            {
                // The prompt defaults to Yes. Yes saves and still cancels the close, so the user
                // must close again after saving; No lets the window close; Cancel keeps it open.
                var result = MessageBox.Show(Properties.Resources.Text_QuestionSaveChanges + DataClass.AppState.Instance.SelectedExam.Name + ServiceClasses.TextUtilities.DecryptText("qKFxgUYbMQ/dGTVjYUGtww=="), Properties.Resources.AppName, MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Yes);
                if (MessageBoxResult.Yes == result)
                {
                    this.SaveMenuItem_Click(null, null);
                    e.Cancel = true;
                    return;
                }
                else if (MessageBoxResult.Cancel == result)
                {
                    e.Cancel = true;
                }
            }
        }
        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            // Minimizing stores nothing in WindowSettings, unlike maximize and restore.
            this.WindowState = WindowState.Minimized;
        }
        private void MaximizeButton_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Maximized;
            // 2 is the value of WindowState.Maximized, which MainWindow_Loaded casts back on the
            // next start; SaveAll writes it out at once.
            DataClass.PrintSettings.WindowSettings.State = 2;
            DataClass.PrintSettings.WindowSettings.SaveAll();
        }
        private void RestoreButton_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Normal;
            // 0 matches WindowState.Normal for the cast in MainWindow_Loaded.
            DataClass.PrintSettings.WindowSettings.State = 0;
            DataClass.PrintSettings.WindowSettings.SaveAll();
        }
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            // Only Normal counts as restored. Maximized and also Minimized show the Restore
            // button, give the frame 7-unit side margins and give the content 7-unit top and side
            // margins.
            if (WindowState.Normal == this.WindowState)
            {
                this.RestoreButton.Visibility = Visibility.Collapsed;
                this.MaximizeButton.Visibility = Visibility.Visible;
                this.WindowFrameGrid.Margin = new Thickness(0, 0, 0, 0);
                this.ContentGrid.Margin = new Thickness(0, 0, 0, 0);
            }
            else
            {
                this.RestoreButton.Visibility = Visibility.Visible;
                this.MaximizeButton.Visibility = Visibility.Collapsed;
                this.WindowFrameGrid.Margin = new Thickness(7, 0, 7, 0);
                this.ContentGrid.Margin = new Thickness(7, 7, 7, 0);
            }
        }

        private void FormatButton_Click(object sender, RoutedEventArgs e)
        {
            // Sets the focused RichTextBox's Tag to true, the flag MainWindow_Closing tests;
            // nothing happens when focus is on any other element.
            var richTextBox = FocusManager.GetFocusedElement(this) as RichTextBox;
            if (null != richTextBox)
            {
                richTextBox.Tag = true;
            }
        }

        private void LicenseButton_Click(object sender, RoutedEventArgs e)
        {
            this.ShowLicense();
        }

        /// <summary>
        /// Each shortcut gets its own RoutedCommand holding one gesture, bound in the window's
        /// CommandBindings. Handlers declared with RoutedEventArgs fit ExecutedRoutedEventHandler
        /// because ExecutedRoutedEventArgs derives from RoutedEventArgs.
        /// </summary>
        private void RegisterShortcut(KeyGesture keyGesture, ExecutedRoutedEventHandler eventHandler)
        {
            var command = new RoutedCommand();
            command.InputGestures.Add(keyGesture);
            this.CommandBindings.Add(new CommandBinding(command, eventHandler));
        }
        
        private void RegisterShortcuts()
        {
            // Registration runs in order inside one try block; if any call throws, the later
            // shortcuts are not registered and the exception is discarded, so loading continues.
            try
            {
                RegisterShortcut(new KeyGesture(Key.O, ModifierKeys.Control), this.OpenMenuItem_Click);
                RegisterShortcut(new KeyGesture(Key.N, ModifierKeys.Control), this.NewMenuItem_Click);
                RegisterShortcut(new KeyGesture(Key.I, ModifierKeys.Control), this.ImportMenuItem_Click);
                RegisterShortcut(new KeyGesture(Key.S, ModifierKeys.Control), this.SaveMenuItem_Click);
                RegisterShortcut(new KeyGesture(Key.S, ModifierKeys.Control | ModifierKeys.Shift), this.SaveAsMenuItem_Click);
                RegisterShortcut(new KeyGesture(Key.F, ModifierKeys.Control), this.FindMenuItem_Click);
                RegisterShortcut(new KeyGesture(Key.I, ModifierKeys.Control | ModifierKeys.Shift), this.ImportTextMenuItem_Click);
                RegisterShortcut(new KeyGesture(Key.F, ModifierKeys.Alt | ModifierKeys.Control), this.ReplaceMenuItem_Click);
                RegisterShortcut(new KeyGesture(Key.F1), this.HelpMenuItem_Click);
                // Alt+Left and Alt+Right step backwards and forwards through the flattened exam
                // tree via Navigate.
                RegisterShortcut(new KeyGesture(Key.Left, ModifierKeys.Alt), this.PreviousCommand_Executed);
                RegisterShortcut(new KeyGesture(Key.Right, ModifierKeys.Alt), this.NextCommand_Executed);
            }
            catch (Exception)
            {
            }
        }
        private void OpenFile()
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.DefaultExt = ServiceClasses.TextUtilities.DecryptText("1RGV8fo5Oy2taOhG2A8ogA==");
            openFileDialog.Filter = Properties.Resources.StringOpenFileFormats;
            // ShowDialog returns a nullable bool, and only true opens the chosen file; a failed
            // license refresh shows the About window, but the file is still opened.
            if (openFileDialog.ShowDialog().Value)
            {
                if (!DataClass.AppState.Instance.RefreshLicenseStatus())
                {
                    ServiceClasses.UiHelper.ShowAboutWindow();
                }
                CurrentApp.Importer.OpenFile(openFileDialog.FileName);
            }
        }

        public void UpdateTitle()
        {
        }

        private void OpenMenuItem_Click(object sender, RoutedEventArgs e)
        {
            OpenFile();
        }
        private void WebsiteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ServiceClasses.UiHelper.OpenUrl(Properties.Resources.UrlWebSite);
        }

        private void SaveMenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.SaveButton_Click(sender, null);
        }

        private void SaveAsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.DefaultExt = ServiceClasses.TextUtilities.DecryptText("1RGV8fo5Oy2taOhG2A8ogA==");
            // The suggested name comes from the exam's BuildFileName. The chosen path is stored on
            // the exam before saving, so a later Save writes there without a dialog.
            saveFileDialog.FileName = DataClass.AppState.Instance.SelectedExam.BuildFileName();
            // The filter is built from two DecryptText results joined directly.
            saveFileDialog.Filter = ServiceClasses.TextUtilities.DecryptText("Ipwh1d8uICoM0bb0DlSAAq+BqvM2QE57/LNto1llt3k=") + ServiceClasses.TextUtilities.DecryptText("Atdcgp6Z/T/5XhGD0E7VCQ==");
            if (saveFileDialog.ShowDialog().Value)
            {
                DataClass.AppState.Instance.SelectedExam.FileName = saveFileDialog.FileName;
                CurrentApp.Importer.SaveFile(saveFileDialog.FileName);
            }
        }

        private void NewMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Outside test mode no question is asked and yn stays No, so a new default exam
            // replaces the current one at once. In test mode Yes saves and keeps the current exam,
            // No discards it and Cancel does nothing.
            var yn = MessageBoxResult.No;
            if (DataClass.AppState.Instance.IsTestMode)
                yn = MessageBox.Show(Properties.Resources.Text_QuestionSaveChanges + DataClass.AppState.Instance.SelectedExam.Name + ServiceClasses.TextUtilities.DecryptText("qKFxgUYbMQ/dGTVjYUGtww=="), Properties.Resources.AppName, MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Yes);
            if (MessageBoxResult.Cancel == yn)
                return;
            if (MessageBoxResult.No == yn)
            {
                DataClass.AppState.Instance.SelectedExam = ServiceClasses.ExamFactory.CreateDefaultExam();
                // An empty FileName makes SaveButton_Click open the Save As dialog for this new
                // exam.
                DataClass.AppState.Instance.SelectedExam.FileName = "";
                DataClass.AppState.Instance.ReplaceSelection(DataClass.AppState.Instance.SelectedExam);

                // LoadSavedExam is called only when the new exam has no public API key.
                if (string.IsNullOrEmpty(DataClass.AppState.Instance.SelectedExam.ApiKey.PublicKey))
                {
                    ServiceClasses.ExamLoader.LoadSavedExam();
                }

                // The image registry is cleared along with the old exam, and test mode is switched
                // off.
                DataClass.ImageRegistry.clear();
                DataClass.AppState.DisableTestMode();
            }
            if (MessageBoxResult.Yes == yn)
                SaveMenuItem_Click(sender, e);
        }
        
        private void ExitMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void OnUndoCommand(object sender, RoutedEventArgs e)
        {
            this.ShowLicense();
        }

        private void ReservedMenuItem_Click(object sender, RoutedEventArgs e)
        {
        }

        private void HelpMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var aboutWindow = new Windows.AboutWindow();
            aboutWindow.Owner = this;
            aboutWindow.ShowDialog();
        }

        private void ImportTextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Opened with a null argument and no PendingFilePath, unlike the route through
            // ImportFile.
            Windows.TextImportWindow textImportWindow = new Windows.TextImportWindow(null);
            textImportWindow.Owner = this;
            textImportWindow.ShowDialog();
        }
        public void ImportFile()
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.DefaultExt = ServiceClasses.TextUtilities.DecryptText("ePOkQvzr18vRnryfG9qpTA==");
            openFileDialog.Filter = Properties.Resources.DialogFilter_Import;
            if (openFileDialog.ShowDialog().Value)
            {
                // The extension is lowercased, so these comparisons ignore its case, unlike the
                // exact comparison in MainWindow_Loaded.
                var extension = Path.GetExtension(openFileDialog.FileName).ToLower();
                // Two extensions open TextImportWindow with the chosen path preset, and a third is
                // imported into the current exam through ImportProgressWindow. The checks are
                // separate ifs; an extension matching none of them does nothing.
                if (ServiceClasses.TextUtilities.DecryptText("2rZGU6yX8/MNMC890oQUtQ==") == extension ||
                    ServiceClasses.TextUtilities.DecryptText("1FzCQsAysqinnhxdHGVPFw==") == extension)
                {
                    Windows.TextImportWindow textImportWindow = new Windows.TextImportWindow(null);
                    textImportWindow.Owner = this;
                    textImportWindow.PendingFilePath = openFileDialog.FileName;
                    textImportWindow.ShowDialog();
                }

                if (ServiceClasses.TextUtilities.DecryptText("hYdrrhUQAebFdlV0okRrEw==") == extension)
                {
                    Windows.ImportProgressWindow importWindow = new Windows.ImportProgressWindow(DataClass.AppState.Instance.SelectedExam, openFileDialog.FileName);
                    importWindow.Owner = this;
                    importWindow.ShowDialog();

                    UpdateTitle();
                }
            }
        }

        private void ImportMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ImportFile();
        }

        private void OpenButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFile();
        }

        private void InsertImageButton_Click(object sender, RoutedEventArgs e)
        {
            var image = this.CreateImageFromFile();
            if (null != image)
            {
                var richTextBox = FocusManager.GetFocusedElement(this) as RichTextBox;
                if (null != richTextBox)
                {
                    // GetInsertionPosition moves forward to the nearest spot that accepts content.
                    // The InlineUIContainer constructor that takes a TextPointer inserts the
                    // container there, so no further Add is needed.
                    TextPointer insertPosition = richTextBox.CaretPosition.GetInsertionPosition(LogicalDirection.Forward);
                    image.HorizontalAlignment = HorizontalAlignment.Left;
                    image.VerticalAlignment = VerticalAlignment.Top;
                    image.Tag = "";
                    var container = new InlineUIContainer(image, insertPosition);
                    container.Tag = "";
                }
            }
        }

        private void FontFamilyComboBox_DropDownClosed(object sender, EventArgs e)
        {
            var richTextBox = FocusManager.GetFocusedElement(this) as RichTextBox;
            if (null != richTextBox)
            {
                ComboBoxItem item = this.FontFamilyComboBox.SelectedItem as ComboBoxItem;
                // The font is chosen by comparing the item's shown text with a resource string;
                // every item other than the monospaced one applies the second font.
                if (Properties.Resources.ToolBarItem_FontMonospaced == item.Content.ToString())
                {
                    richTextBox.Selection.ApplyPropertyValue(Inline.FontFamilyProperty, new FontFamily(ServiceClasses.TextUtilities.DecryptText("6bSSZZAIwQQl1xyoWRGxQg==")));
                    richTextBox.Tag = true;
                }
                else
                {
                    richTextBox.Selection.ApplyPropertyValue(Inline.FontFamilyProperty, new FontFamily(ServiceClasses.TextUtilities.DecryptText("GEaRKxHEvtKXyZjQf6hL0Q==")));
                    richTextBox.Tag = true;
                }
            }
        }

        private void FontSizeComboBox_DropDownClosed(object sender, EventArgs e)
        {
            var richTextBox = FocusManager.GetFocusedElement(this) as RichTextBox;
            if (null != richTextBox)
            {
                ComboBoxItem item = this.FontSizeComboBox.SelectedItem as ComboBoxItem;
                // Normal applies 13, Small 9 and any other entry 18 device-independent units to
                // the selection; each sets the box's Tag to true.
                if (Properties.Resources.ToolBarItem_Normal == item.Content.ToString())
                {
                    richTextBox.Selection.ApplyPropertyValue(Inline.FontSizeProperty, 13d);
                    richTextBox.Tag = true;
                }
                else if (Properties.Resources.ToolBarItem_Small == item.Content.ToString())
                {
                    richTextBox.Selection.ApplyPropertyValue(Inline.FontSizeProperty, 9d);
                    richTextBox.Tag = true;
                }
                else
                {
                    richTextBox.Selection.ApplyPropertyValue(Inline.FontSizeProperty, 18d);
                    richTextBox.Tag = true;
                }
            }
        }

        private void BlackTextButton_Click(object sender, RoutedEventArgs e)
        {
            var richTextBox = FocusManager.GetFocusedElement(this) as RichTextBox;
            if (null != richTextBox)
            {
                // Black text here and the color picker below do not set the box's Tag, unlike the
                // font family and size changes.
                richTextBox.Selection.ApplyPropertyValue(Inline.ForegroundProperty, Brushes.Black);
            }
        }

        private void SubscriptButton_Click(object sender, RoutedEventArgs e)
        {
            var richTextBox = FocusManager.GetFocusedElement(this) as RichTextBox;
            if (null != richTextBox)
            {
                var currentAlignment = richTextBox.Selection.GetPropertyValue(Inline.BaselineAlignmentProperty);
                // If the whole selection is already subscript, it goes back to baseline. Otherwise,
                // mixed selections included, the whole selection becomes subscript.
                var newAlignment = BaselineAlignment.Subscript.Equals(currentAlignment) ? BaselineAlignment.Baseline : BaselineAlignment.Subscript;
                richTextBox.Selection.ApplyPropertyValue(Inline.BaselineAlignmentProperty, newAlignment);
            }
        }

        private void SuperscriptButton_Click(object sender, RoutedEventArgs e)
        {
            var richTextBox = FocusManager.GetFocusedElement(this) as RichTextBox;
            if (null != richTextBox)
            {
                // Same toggle rule as SubscriptButton_Click, but with Superscript; both share
                // BaselineAlignmentProperty, so applying it to subscript text replaces the
                // subscript.
                var currentAlignment = richTextBox.Selection.GetPropertyValue(Inline.BaselineAlignmentProperty);
                var newAlignment = BaselineAlignment.Superscript.Equals(currentAlignment) ? BaselineAlignment.Baseline : BaselineAlignment.Superscript;
                richTextBox.Selection.ApplyPropertyValue(Inline.BaselineAlignmentProperty, newAlignment);
            }
        }

        private void TextColorPicker_DropDownClosed(object sender, EventArgs e)
        {
            var richTextBox = FocusManager.GetFocusedElement(this) as RichTextBox;
            if (null != richTextBox)
            {
                // The picker's current SelectedBrush is applied whenever its drop-down closes,
                // even if the choice did not change.
                richTextBox.Selection.ApplyPropertyValue(Inline.ForegroundProperty, this.TextColorPicker.SelectedBrush);
            }
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Saving needs a successful license refresh; otherwise only the About window is shown.
            // Only an exactly empty FileName, as set by NewMenuItem_Click, goes through Save As;
            // any other value is saved to directly.
            if (DataClass.AppState.Instance.RefreshLicenseStatus())
            {
                if ("" == DataClass.AppState.Instance.SelectedExam.FileName)
                    SaveAsMenuItem_Click(sender, null);
                else
                    CurrentApp.Importer.SaveFile(DataClass.AppState.Instance.SelectedExam.FileName);
            }
            else
            {
                ServiceClasses.UiHelper.ShowAboutWindow();
            }
        }

        private void BoldButton_Click(object sender, RoutedEventArgs e)
        {
            var richTextBox = FocusManager.GetFocusedElement(this) as RichTextBox;
            if (null != richTextBox)
            {
                // FontWeightProperty here is the window's inherited identifier, the same
                // dependency property that Inline uses, so it reads the selection's weight.
                // Comparing with this.FontWeight's type just tests for the FontWeight struct.
                var currentWeight = richTextBox.Selection.GetPropertyValue(FontWeightProperty);
                // The selection's value is of FontWeight type only when the whole selection shares
                // one weight: bold text becomes Normal, any other weight Bold. A mixed selection is
                // set to Normal.
                if (currentWeight.GetType() == this.FontWeight.GetType())
                {
                    FontWeight weight = (FontWeight)currentWeight;
                    richTextBox.Selection.ApplyPropertyValue(Inline.FontWeightProperty, FontWeights.Bold == weight ? FontWeights.Normal : FontWeights.Bold);
                }
                else
                    richTextBox.Selection.ApplyPropertyValue(Inline.FontWeightProperty, FontWeights.Normal);
            }
        }

        public void OnDocumentLoaded()
        {
        }


        private Image CreateImageFromFile()
        {
            // Returns an Image control sized to the picked source's Width and Height, or null when
            // PickImageFromFile returns null.
            var image = ServiceClasses.UiHelper.PickImageFromFile();
            if ( null != image )
            {
                var imageControl = new Image();
                imageControl.Source = image;
                imageControl.Width = image.Width;
                imageControl.Height = image.Height;
                return imageControl;
            }
            return null;
        }

        private void ShowLicense()
        {
            ServiceClasses.UiHelper.ShowLicenseWindow();
        }

        private void ReplaceMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ServiceClasses.UiHelper.ShowDemoNoticeWindow();
        }

        /// <summary>
        /// The tree follows SelectedItem through its binding, and AppState_ContentChanged puts the
        /// item's editor in EditorGrid.
        /// </summary>
        public void NavigateTo(object item, object target = null)
        {
            DataClass.AppState.Instance.SelectedItem = item;
        }

        /// <summary>
        /// Shows in EditorGrid the editor that serves the selected item; an editor already showing
        /// that item stays, so a repeated selection keeps its state.
        /// </summary>
        private void AppState_ContentChanged(object sender, EventArgs e)
        {
            object item = DataClass.AppState.Instance.SelectedItem;
            // DataContext is compared with ==, a reference comparison on object, so an equal but
            // distinct object still gets a new editor.
            if (1 == EditorGrid.Children.Count && (EditorGrid.Children[0] as FrameworkElement).DataContext == item) return;
            // The old editor lets go of the item's documents, which a new editor may take next.
            foreach (FrameworkElement oldEditor in EditorGrid.Children) oldEditor.DataContext = null;
            EditorGrid.Children.Clear();
            UserControl editor = null;
            // Exam2 and Exam3 get their own editors, while QuestionBlock and Exam share
            // QuestionsPage. An item of any other type leaves EditorGrid empty, because the old
            // editor has already been removed.
            if (item is DataClass.Exam2) editor = new Controls.ExamEditorControl();
            else if (item is DataClass.Exam3) editor = new Controls.StudyTreeControl();
            else if (item is DataClass.QuestionBlock || item is DataClass.Exam) editor = new Controls.QuestionsPage();
            else if (item is DataClass.Question2 question)
            {
                // Question2 items pick their editor from the question's Type; any kind not listed
                // here gets Question_Unknown.
                switch (question.Type)
                {
                    case DataClass.QuestionKind.Heading: editor = new Controls.QuestionEditor(); break;
                    case DataClass.QuestionKind.Paragraph2: editor = new Controls.MultipleChoices(); break;
                    case DataClass.QuestionKind.Table2: editor = new Controls.QuestionEditor2(); break;
                    case DataClass.QuestionKind.Image2: editor = new Controls.HotspotQuestionControl(); break;
                    case DataClass.QuestionKind.Note: editor = new Controls.ImageAnswerEditor(); break;
                    case DataClass.QuestionKind.Footer: editor = new Controls.ImageLayoutEditor(); break;
                    default: editor = new Controls.Question_Unknown(); break;
                }
            }
            if (null != editor)
            {
                // The DataContext is set before the control is added to the grid.
                editor.DataContext = item;
                EditorGrid.Children.Add(editor);
            }
        }

        private void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            // The dialog is offered only when StatusText names an existing file. SearchText
            // replaces the {{VERSION}} placeholder, and Yes passes StatusText to OpenUrl.
            if (File.Exists(DataClass.AppState.Instance.StatusText))
            {
                if (MessageBoxResult.Yes == MessageBox.Show(Properties.Resources.Question_UpdateAvailable.Replace("{{VERSION}}", DataClass.AppState.Instance.SearchText), Properties.Resources.Title_UpdateAvailable, MessageBoxButton.YesNo, MessageBoxImage.Question))
                {
                    ServiceClasses.UiHelper.OpenUrl(DataClass.AppState.Instance.StatusText);
                }
            }
        }

        private void FindMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ServiceClasses.UiHelper.ShowModelessWindow();
        }

        private void NextCommand_Executed(object sender, RoutedEventArgs e)
        {
            // Shortcuts and toolbar buttons all end in Navigate; each passes -1 as the index
            // argument.
            Navigate("NEXT", -1);
        }

        private void PreviousCommand_Executed(object sender, RoutedEventArgs e)
        {
            Navigate("PREVIOUS", -1);
        }

        private void NavigationButton_Click(object sender, RoutedEventArgs e)
        {
            Navigate((sender as Button)?.Tag?.ToString(), -1);
        }

        /// <summary>
        /// Directions are the strings FIRST, PREVIOUS, NEXT and LAST, taken from a button's Tag or
        /// from a shortcut; null or any other string flattens the tree but changes nothing.
        /// </summary>
        private void Navigate(string direction, int index = -1)
        {
            if ("FIRST" == direction)
            {
                // FIRST selects the exam itself without flattening the tree.
                DataClass.AppState.Instance.SelectedItem = DataClass.AppState.Instance.SelectedExam;
            }
            else
            {
                // FlattenTree returns a task, and its Result is waited on here, giving the tree's
                // items as one list.
                List<object> items = DataClass.AppState.Instance.SelectedExam.FlattenTree().Result;
                // IndexOf gives -1 when the current item is not in the list. With 5 items,
                // position 0 ignores PREVIOUS and position 4 ignores NEXT; at -1, NEXT selects
                // items[0] and PREVIOUS does nothing.
                int position = items.IndexOf(DataClass.AppState.Instance.SelectedItem);
                if ("PREVIOUS" == direction)
                {
                    if (0 < position)
                        SelectItem(items[position - 1]);
                }
                else if ("NEXT" == direction)
                {
                    if (items.Count - 1 > position)
                        SelectItem(items[position + 1]);
                }
                else if ("LAST" == direction)
                {
                    // LAST takes the final flattened item and assigns SelectedItem directly rather
                    // than through SelectItem.
                    DataClass.AppState.Instance.SelectedItem = items.ElementAt(items.Count - 1);
                }
            }
        }

        private void MainWindow_Drop(object sender, DragEventArgs e)
        {
            // GetData yields null when the drop carries no file list, which the null check covers.
            var droppedFiles = (string[])e.Data.GetData(DataFormats.FileDrop);
            if (droppedFiles != null && 0 < droppedFiles.Length)
            {
                foreach (var item in droppedFiles)
                {
                    // Only an extension exactly equal to lowercase ".vcex" qualifies; the first
                    // such file is opened and the rest of the drop is ignored. The current exam is
                    // reset first, and a failed license refresh only shows the About window.
                    if (".vcex" == Path.GetExtension(item))
                    {
                        if (!DataClass.AppState.Instance.RefreshLicenseStatus())
                        {
                            ServiceClasses.UiHelper.ShowAboutWindow();
                        }
                        DataClass.AppState.Instance.SelectedExam.Reset();
                        CurrentApp.Importer.OpenFile(item);
                        break;
                    }
                }
            }
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            ServiceClasses.UiHelper.ShowHelpWindow();
        }
        private void LicenseMenuButton_Click(object sender, RoutedEventArgs e)
        {
            this.ShowLicense();
        }

        public void CreateItem(object sender, string e)
        {
            switch(e)
            {
                case "NEW_EXAM":
                    // The new exam is named from the count of the current exam's Questions: with 3
                    // entries it is "Exam 3".
                    ServiceClasses.ExamFactory.AddExam(DataClass.AppState.Instance.SelectedExam, "Exam " + DataClass.AppState.Instance.SelectedExam.Questions.Count.ToString());
                    break;
                case "NEW_TESTLET":
                    // The as cast gives null when the selection is not an Exam, and that null is
                    // passed on to the factory.
                    ServiceClasses.ExamFactory.AddTextBlock(DataClass.AppState.Instance.SelectedItem as DataClass.Exam, Properties.Resources.Text_Testlet);
                    break;
                case "NEW_QSET":
                    ServiceClasses.ExamFactory.AddQuestionSet(DataClass.AppState.Instance.SelectedItem as DataClass.Exam, Properties.Resources.Text_QuestionSet);
                    break;
                case "NEW_QUESTION":
                    Windows.QuestionEditorWindow questionEditor = new Windows.QuestionEditorWindow(this, null);
                    // The question is added only when the dialog returns true; its SelectedType
                    // decides the kind of question added.
                    if (questionEditor.ShowDialog().Value)
                    {
                        // A selected question stands for the testlet or question set that holds it.
                        object container = DataClass.AppState.Instance.SelectedItem;
                        // The FindParentOfItem task is waited on here. If neither the selection
                        // nor its parent is a QuestionBlock, nothing is added.
                        if (container is DataClass.Question2 question) container = DataClass.AppState.Instance.SelectedExam.FindParentOfItem(question).Result;
                        if (container is DataClass.QuestionBlock block) ServiceClasses.ExamFactory.AddQuestion(block, questionEditor.SelectedType);
                    }
                    break;
            }
        }

        private void NewQuestionButton_Click(object sender, RoutedEventArgs e)
        {
            // Takes the same path as the toolbar's NEW_QUESTION action.
            CreateItem(this, "NEW_QUESTION");
        }

        public void RefreshTree()
        {
            // Delegates to the documentTree control's own RefreshTree.
            documentTree.RefreshTree();
        }
    }
}
