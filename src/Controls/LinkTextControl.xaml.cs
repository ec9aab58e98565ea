/*
 * Clickable text that raises onClicked on left mouse button release.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace ExamCreator.Controls
{
    /// <summary>
    /// LinkTextControl.xaml 的互動邏輯
    /// </summary>
    public partial class LinkTextControl : UserControl
    {
        public event EventHandler onClicked;

        public LinkTextControl()
        {
            InitializeComponent();
        }

        private void textString_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Passes null event args, so handlers only get the control as sender.
            onClicked?.Invoke(this, null);
        }
    }
}
