/*
 * Empty user control that only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace ExamCreator.Controls
{
    public partial class EmptyControl : UserControl
    {
        public EmptyControl()
        {
            InitializeComponent();
        }
    }
}
