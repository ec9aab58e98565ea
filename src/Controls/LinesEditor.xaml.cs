using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using static ExamCreator.ServiceClasses.DocumentBuilder;

namespace ExamCreator.Controls
{
    /// <summary>
    /// Interaction logic for LinesEditor.xaml
    /// </summary>
    public partial class LinesEditor : UserControl
    {
        public LinesEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each list is joined with CRLF, the same separator SaveLines splits on, so unchanged text
        /// saves back to the same entries apart from blank ones. Load does not run again if the
        /// control is reused, so text typed earlier is kept.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Need to NewLine strings
            ItemsTextBox01.Text =
                string.Join("\r\n", PatternSettings.l367c92e53181d1e2f3a57a7b704b35b8);
            ItemsTextBox02.Text =
                string.Join("\r\n", PatternSettings.led1adac38b08a3598960b74060fd9408);
            // Box 04 is filled before box 03 on purpose; this pairing must stay identical to the
            // one in SaveLines.
            ItemsTextBox04.Text =
                string.Join("\r\n", PatternSettings.l27e418949d86591901a92ef836180bb7);
            ItemsTextBox03.Text =
                string.Join("\r\n", PatternSettings.l77f1275e9876fca928533004c55bb969);

            ItemsTextBox05.Text =
                string.Join("\r\n", PatternSettings.l53d2e82d8b879692edf3dcef4cc2271e);
            ItemsTextBox06.Text =
                string.Join("\r\n", PatternSettings.lb7f7af270ec8a9afe3bb2be2f8420209);
            ItemsTextBox07.Text =
                string.Join("\r\n", PatternSettings.lf45f5cd8928d2f649f7afd28aa3de140);
            ItemsTextBox08.Text =
                string.Join("\r\n", PatternSettings.l49208919d4cf8caba4ebb01f44544ff8);
            ItemsTextBox09.Text =
                string.Join("\r\n", PatternSettings.lb9de2e6b88aa31391b78ecd75899be7f);
            ItemsTextBox10.Text =
                string.Join("\r\n", PatternSettings.l20dc5dafd1e5cfcc14351d16e35982bb);
            ItemsTextBox11.Text =
                string.Join("\r\n", PatternSettings.l054aac08791a8794161ac36f5f974c21);

            ItemsTextBox12.Text =
                string.Join("\r\n", PatternSettings.lc5772397c76e032e59449586fce0d424);
            ItemsTextBox13.Text =
                string.Join("\r\n", PatternSettings.l620dbd98350d05e3c60d0420e2b9c0d4);
            ItemsTextBox14.Text =
                string.Join("\r\n", PatternSettings.l20fc7e5bc131de30330c8810a7552b2d);
        }
        /// <summary>
        /// Replaces all fourteen lists from the boxes, then calls the final method once after every
        /// list has been assigned.
        /// </summary>
        internal void SaveLines()
        {
            // Need to NewLine strings
            PatternSettings.l367c92e53181d1e2f3a57a7b704b35b8 =
                ItemsTextBox01.Text.Split
                (new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            PatternSettings.led1adac38b08a3598960b74060fd9408 =
                ItemsTextBox02.Text.Split
                (new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            // Box 04 feeds this list and box 03 the next one, matching the crossed order used when
            // loading; swapping either side alone would move entries between the two lists on
            // save.
            PatternSettings.l27e418949d86591901a92ef836180bb7 =
                ItemsTextBox04.Text.Split
                (new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            PatternSettings.l77f1275e9876fca928533004c55bb969 =
                ItemsTextBox03.Text.Split
                (new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();

            PatternSettings.l53d2e82d8b879692edf3dcef4cc2271e =
                ItemsTextBox05.Text.Split
                (new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            PatternSettings.lb7f7af270ec8a9afe3bb2be2f8420209 =
                ItemsTextBox06.Text.Split
                (new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            PatternSettings.lf45f5cd8928d2f649f7afd28aa3de140 =
                ItemsTextBox07.Text.Split
                (new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            PatternSettings.l49208919d4cf8caba4ebb01f44544ff8 =
                ItemsTextBox08.Text.Split
                (new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            PatternSettings.lb9de2e6b88aa31391b78ecd75899be7f =
                ItemsTextBox09.Text.Split
                (new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            PatternSettings.l20dc5dafd1e5cfcc14351d16e35982bb =
                ItemsTextBox10.Text.Split
                (new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            PatternSettings.l054aac08791a8794161ac36f5f974c21 =
                ItemsTextBox11.Text.Split
                (new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();

            PatternSettings.lc5772397c76e032e59449586fce0d424 =
                ItemsTextBox12.Text.Split
                (new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            PatternSettings.l620dbd98350d05e3c60d0420e2b9c0d4 =
                ItemsTextBox13.Text.Split
                (new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            PatternSettings.l20fc7e5bc131de30330c8810a7552b2d =
                ItemsTextBox14.Text.Split
                (new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();

            // Called after all fourteen assignments so it sees the complete set of new lists.
            PatternSettings.lbd9109f10eadda9c0f316ede9a5e9f53();
        }
    }
}
