/*
 * Status bar user control; the constructor only builds its XAML-defined content, and no logic
 * lives here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ExamCreator.Properties;

namespace ExamCreator.Controls
{
    /// <summary>
    /// Statusbar
    /// </summary>
    public partial class StatusBarView: UserControl
    {

        public StatusBarView()
        {
            InitializeComponent();
        }
    }
}
