/*
 * User control whose code-behind only loads its XAML-defined content through InitializeComponent,
 * and it holds no state or logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using ExamCreator.Properties;

namespace ExamCreator.Controls
{
    /// <summary>
    /// Interaktion mit BlankPanel.xaml
    /// </summary>
    public partial class BlankPanel: UserControl
    {
        public BlankPanel()
        {
            InitializeComponent();
        }
    }
}
