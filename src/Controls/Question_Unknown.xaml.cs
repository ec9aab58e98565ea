/*
 * User control whose code-behind does nothing beyond calling InitializeComponent in its
 * constructor, so its layout and any bindings come entirely from the matching XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using ExamCreator.DataClass;
using ExamCreator.Properties;
using ExamCreator.Windows;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace ExamCreator.Controls
{
    /// <summary>
    /// Interaktion mit Question_Unknown.xaml
    /// </summary>
    public partial class Question_Unknown : UserControl
    {
        public Question_Unknown()
        {
            InitializeComponent();
        }
    }
}
