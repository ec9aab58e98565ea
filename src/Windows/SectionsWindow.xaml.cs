/*
 * Lets the user edit four pattern lists of DocumentBuilder.PatternSettings as multi-line text and
 * save them. Loading joins each list with CRLF into a titled Section2 shown in SectionList; saving
 * matches each section by title, splits its text back into lines, replaces the list and calls
 * SaveAll. The titles are the only link between section and list, so both methods must use
 * identical strings.
 */
using ExamCreator.ServiceClasses;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ExamCreator.Windows
{
    /// <summary>
    /// 儻乕儔僣僕 cs 僼傽僀儖
    /// </summary>
    public partial class SectionsWindow : Window
    {
        public List<Section2> Sections { get; set; } = new List<Section2>();
        /// <summary>
        /// SaveButton_Click reads Body back, so an edit counts only if it reaches this property.
        /// </summary>
        public class Section2
        {
            public string Title { get; set; } = "";
            public string Subtitle { get; set; } = "";
            public string Body { get; set; } = "";
        }
        /// <summary>
        /// 僐儞僗僩儔僋僞
        /// </summary>
        public SectionsWindow()
        {
            InitializeComponent();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Sections.Add(new Section2{Title = "Exams", Body=string.Join("\r\n", DocumentBuilder.PatternSettings.ExamEntries)});
            Sections.Add(new Section2{Title = "Question Sets", Body=string.Join("\r\n", DocumentBuilder.PatternSettings.SetEntries)});
            Sections.Add(new Section2{Title = "Case Study", Body=string.Join("\r\n", DocumentBuilder.PatternSettings.CaseStudyEntries)});
            Sections.Add(new Section2{Title = "Questions", Body=string.Join("\r\n", DocumentBuilder.PatternSettings.QuestionEntries)});
            SectionList.ItemsSource = Sections;
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            foreach(var item in Sections)
            {
                if ("Exams" == item.Title)
                {
                    // Clear empties the old list object before the property is replaced, so any
                    // other holder of that old reference sees it empty.
                    DocumentBuilder.PatternSettings.ExamEntries.Clear();
                    // A trailing newline leaves an empty last entry: "a\r\nb\r\n" becomes "a", "b"
                    // and "".
                    DocumentBuilder.PatternSettings.ExamEntries = item.Body.Replace("\r\n", "\n").Split('\n').ToList();
                }
                else if ("Question Sets" == item.Title)
                {
                    DocumentBuilder.PatternSettings.SetEntries.Clear();
                    DocumentBuilder.PatternSettings.SetEntries = item.Body.Replace("\r\n", "\n").Split('\n').ToList();
                }
                else if ("Case Study" == item.Title)
                {
                    DocumentBuilder.PatternSettings.CaseStudyEntries.Clear();
                    DocumentBuilder.PatternSettings.CaseStudyEntries = item.Body.Replace("\r\n", "\n").Split('\n').ToList();
                }
                else if ("Questions" == item.Title)
                {
                    DocumentBuilder.PatternSettings.QuestionEntries.Clear();
                    DocumentBuilder.PatternSettings.QuestionEntries = item.Body.Replace("\r\n", "\n").Split('\n').ToList();
                }
            }
            // SaveAll runs once after the loop even when no title matched, and the window stays
            // open after saving.
            DocumentBuilder.PatternSettings.SaveAll();
        }
    }
}
