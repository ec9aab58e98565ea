/*
 * Code-behind for a WPF user control that only loads its XAML layout in the constructor and adds
 * no behaviour of its own.
 */
using ExamCreator.ServiceClasses;
using System.Windows;
using System.Windows.Controls;
using static ExamCreator.MainWindow;

namespace ExamCreator.Controls.Case_Study_Parts
{
    /// <summary>
    /// Interaction logic for CaseStudy_Folder.xaml
    /// </summary>
    public partial class CaseStudy_Folder : UserControl
    {
        public CaseStudy_Folder()
        {
            InitializeComponent();
        }
    }
}
