/*
 * Code-behind for a view that only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace ExamCreator.Controls.Import_Parts
{
    public partial class ImportPartView : UserControl
    {
        public ImportPartView()
        {
            InitializeComponent();
        }
    }
}
