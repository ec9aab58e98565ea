using ExamCreator.DataClass;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ExamCreator.ServiceClasses
{
    public class DocumentBuilder
    {
        // Define global regex instances in a "data access" class
        #region here are a bunch of refex expressions of images and tables
        public static ImportData PatternSettings { get; set; } = new ImportData();
        #endregion


        public string Delimiter = TextUtilities.DecryptText("M7Gg/FVTEfxkCZlqbjGlmfTNCjxf6gIO4K22GWIbktg=");
        #region flowDoc
        /// <summary>
        /// this method gets a text in string and makes flowDoc from it
        /// </summary>
        /// <param name="selectedExam"></param>
        /// <param name="text"></param>
        /// <returns></returns>
        public static FlowDocument ConvertToFlowDocument(Exam2 selectedExam, string text)
        {
            // Assigned inside the dispatcher callback. Invoke waits for it, so the value is set
            // before it is returned.
            FlowDocument document = null;
            // this comes in to resolve an issue that competes toghether with async in the mainwinfow so we just tell it in the application level that it must wait for this method or in another words its Synchronous
            Application.Current.Dispatcher.Invoke(() =>
            {

                document = new FlowDocument();
                // Splits on "\n" only, so a preceding "\r" stays at the end of each line.
                string[] lines = text.Split(new string[] { "\n" }, StringSplitOptions.None);
                foreach (var line in lines)
                {
                    Paragraph paragraph = new Paragraph();
                    // Split removes the opening marker text. Text before the first marker forms a
                    // block of its own, and an empty piece (a line starting with the marker) is
                    // skipped.
                    string[] blocks = line.Split(new string[] { "{%__block" }, StringSplitOptions.None);

                    foreach (var item in blocks)
                    {
                        if (string.IsNullOrEmpty(item))
                        {
                            continue;
                        }
                        var styleJson = TextUtilities.ExtractBetween(item, "{", "}");
                        ExamCreator.DataClass.TextStyle style = null;
                        // Any deserialization failure, including a null styleJson, is swallowed.
                        // style then stays null and the block keeps default formatting.
                        try
                        {
                            style = JsonConvert.DeserializeObject<ExamCreator.DataClass.TextStyle>(styleJson);
                        }
                        catch
                        {

                        }
                        string content = item;
                        // The JSON is cut out of the content only when it parsed, so a brace
                        // section that fails to parse stays in the text.
                        if (!string.IsNullOrEmpty(styleJson) && style != null)
                            content = content.Replace(styleJson, "");
                        // Removes the end marker and the "__%}" that closes each opening marker.
                        content = content.Replace("{%__endBlock__%}", "").Replace("__%}", "");
                        var parsed = RichTextHelper.ParseRichText(content, DataFormats.Text).GetDocument();

                        // Walks backwards so removing a block does not shift the indices still to
                        // be visited.
                        for (int i = parsed.Blocks.Count - 1; i >= 0; i--)
                        {
                            Block blk = parsed.Blocks.ElementAt(i);
                            if (blk is Paragraph)
                            {
                                Paragraph p = (Paragraph)blk;
                                if (1 == p.Inlines.Count)
                                {
                                    // Precondition: the single inline must be a Run, or this cast
                                    // throws.
                                    Run r = (Run)p.Inlines.ElementAt(0);
                                    if (r != null && string.IsNullOrEmpty(r.Text))
                                    {
                                        parsed.Blocks.Remove(blk);
                                        continue;
                                    }
                                    else
                                    {

                                        if (style != null)
                                        {
                                            // Size, color and weight are applied only together
                                            // with a font family. A style without FontFamily
                                            // leaves all four at their defaults.
                                            if (style.FontFamily != null)
                                            {
                                                r.FontFamily = style.FontFamily;
                                                r.FontSize = style.Size;
                                                r.Foreground = new SolidColorBrush(style.Color);
                                                r.FontWeight = style.FontWeight;
                                            }

                                        }
                                        paragraph.Inlines.Add(r);
                                    }
                                }
                            }
                        }

                    }


                    // Lines that yield no runs add no paragraph, so blank lines do not appear in
                    // the document.
                    if (0 < paragraph.Inlines.Count)
                        document.Blocks.Add(paragraph);
                }
                // Runs after every paragraph is built, so it works on the whole document.
                FlowDocumentHelper.InsertImagesAtMarkers(document, selectedExam);
                if (document == null)
                    document = new FlowDocument();
            });
            // this comes in to resolve an issue that competes toghether with async in the mainwinfow so we just tell it in the application level that it must wait for this method
            return document;
        }

        internal static void Initialize()
        {
        }

        /// <summary>
        ///   it removes every marked section from the text
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string StripMarkers(string text)
        {
            // Repeats until no opening marker is left, so every marked section is removed, not
            // only the first.
            while (0 <= text.IndexOf(TextUtilities.DecryptText("l401PBUuglv+ziIJJKT5eg==")))
                text = TextUtilities.ReplaceBetween(text, TextUtilities.DecryptText("l401PBUuglv+ziIJJKT5eg=="), TextUtilities.DecryptText("AICFFdlU+hNwwv/YE13wZA=="), "");

            return text;
        }


        /// <summary>
        ///     it checks if any of the exam patterns is met
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static bool MatchesHeaderPattern(string text)
        {
            // Patterns from ExamEntries are tested against the trimmed text, and the first match
            // ends the search. An empty list gives false.
            foreach (var pattern in DocumentBuilder.PatternSettings.ExamEntries)
            {
                if (Regex.IsMatch(text.Trim(), pattern))
                    return true;
            }

            return false;
        }

        /// <summary>
        ///  it checks if any of the case study patterns is met
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static bool MatchesFooterPattern(string text)
        {
            // Same rule as MatchesHeaderPattern, but with CaseStudyEntries.
            foreach (var pattern in DocumentBuilder.PatternSettings.CaseStudyEntries)
            {
                if (Regex.IsMatch(text.Trim(), pattern))
                    return true;
            }

            return false;
        }




        /// <summary>
        ///  it checks if any of the set patterns is met
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static bool MatchesQuestionPattern(string text)
        {
            // Same rule, with SetEntries.
            foreach (var pattern in DocumentBuilder.PatternSettings.SetEntries)
            {
                if (Regex.IsMatch(text.Trim(), pattern))
                    return true;
            }

            return false;
        }
        /// <summary>
        ///it checks if any of the question patterns is met
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static bool MatchesAnswerPattern(string text)
        {
            // Same rule, with QuestionEntries.
            foreach (var pattern in DocumentBuilder.PatternSettings.QuestionEntries)
            {
                if (Regex.IsMatch(text.Trim(), pattern))
                    return true;
            }

            return false;
        }
        /// <summary>
        ///it removes the first question pattern that is met from the text
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string RemoveAnswerPattern(string text)
        {
            foreach (var pattern in DocumentBuilder.PatternSettings.QuestionEntries)
            {
                if (Regex.IsMatch(text.Trim(), pattern))
                {
                    // Only the first matching pattern is applied, and all of its matches are
                    // removed from the trimmed text, followed by one space. For example, pattern
                    // ^\d+\.\s* on " 12. Define x" gives "Define x ". With no match the text comes
                    // back untrimmed and without the space.
                    return Regex.Replace(text.Trim(), pattern, "") + " ";
                }
            }

            return text;
        }



        /// <summary>
        /// it removes the first uiContainer (mostly images) that has the guid of the id parameter
        /// </summary>
        /// <param name="document"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public static bool RemoveInlineByGuid(FlowDocument document, Guid id)
        {
            // Only top-level paragraphs are scanned. Inlines inside lists, tables or sections are
            // not visited.
            foreach (Block blk in document.Blocks)
            {
                if (blk is Paragraph paragraph)
                {
                    foreach (var item in paragraph.Inlines)
                    {
                        if (item is InlineUIContainer)
                        {
                            var uic = item as InlineUIContainer;
                            // A container whose string Tag parses to a guid is compared by that
                            // guid. Any other container is identified by hashing its image.
                            if (!string.IsNullOrEmpty(uic.Tag as string) && Guid.Empty != ImageUtility.ParseGuidOrEmpty(uic.Tag as string))
                            {
                                if (ImageUtility.ParseGuidOrEmpty(uic.Tag as string) == id)
                                {
                                    paragraph.Inlines.Remove(uic);
                                    // Returning straight after Remove means the modified Inlines
                                    // collection is not enumerated further.
                                    return true;
                                }
                            }
                            else
                            {
                                if (uic.Child is Image)
                                {
                                    var img = (Image)uic.Child;
                                    // The cast assumes the source is a BitmapImage. The image is
                                    // looked up in ImageRegistry by the MD5 hex of its base64 PNG.
                                    var base64 = ImageUtility.ToBase64Png((BitmapImage)img.Source);
                                    var image = ImageRegistry.FindByHash(ImageUtility.ComputeMd5Hex(base64));
                                    if (image != null)
                                    {
                                        if (image.Id == id)
                                        {
                                            paragraph.Inlines.Remove(uic);
                                            return true;
                                        }
                                        else
                                            uic.Tag = image.Id;
                                    }

                                }
                            }

                        }
                    }

                }
            }
            return false;
        }

        /// <summary>
        ///  returns null or the first group of the first correct answer pattern that is met
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        internal static string ExtractFirstGroup(string text)
        {
            // Groups.Count includes group 0, so "1 <" means the pattern has at least one capture
            // group. A pattern without one is passed over for the next. For example,
            // Answer:\s*([A-D]) on "Answer: C" gives "C".
            foreach (var pattern in DocumentBuilder.PatternSettings.CorrectAnswerEntries)
            {
                if (Regex.IsMatch(text.Trim(), pattern))
                {
                    MatchCollection matchCollection = Regex.Matches(text.Trim(), pattern);
                    if (0 < matchCollection.Count)
                    {
                        if (1 < matchCollection[0].Groups.Count) return matchCollection[0].Groups[1].Value;


                    }
                }
            }

            return null;
        }


        /// <summary>
        /// returns null or the given group of the first pattern that is met
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        internal static string ExtractGroup(string text, List<string> patterns, int groupIndex = 1)
        {
            // Capture groups count from 1. A groupIndex of 0 returns the whole match, and an index
            // beyond a pattern's groups moves on to the next pattern.
            foreach (var pattern in patterns)
            {
                if (Regex.IsMatch(text.Trim(), pattern))
                {
                    MatchCollection matchCollection = Regex.Matches(text.Trim(), pattern);
                    if (0 < matchCollection.Count)
                    {
                        if (groupIndex < matchCollection[0].Groups.Count) return matchCollection[0].Groups[groupIndex].Value;


                    }
                }
            }

            return null;
        }



        /// <summary>
        /// returns null or the first group of the first exam pattern that is met
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        internal static string ExtractHeaderGroup(string text)
        {
            // Group 1 of the first ExamEntries pattern that matches and has a capture group.
            foreach (var pattern in DocumentBuilder.PatternSettings.ExamEntries)
            {
                if (Regex.IsMatch(text.Trim(), pattern))
                {
                    MatchCollection matchCollection = Regex.Matches(text.Trim(), pattern);
                    if (0 < matchCollection.Count)
                    {
                        if (1 < matchCollection[0].Groups.Count) return matchCollection[0].Groups[1].Value;


                    }
                }
            }

            return null;
        }
        /// <summary>
        ///   returns null or the first group of the first section pattern that is met
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        internal static string ExtractAlternateGroup(string text)
        {
            // Group 1 of the first SectionEntries pattern that matches and has a capture group.
            foreach (var pattern in DocumentBuilder.PatternSettings.SectionEntries)
            {
                if (Regex.IsMatch(text.Trim(), pattern))
                {
                    MatchCollection matchCollection = Regex.Matches(text.Trim(), pattern);
                    if (0 < matchCollection.Count)
                    {
                        if (1 < matchCollection[0].Groups.Count) return matchCollection[0].Groups[1].Value;


                    }
                }
            }

            return null;
        }




        /// <summary>
        ///   it puts all groups of the first match of every enabled rule in a list
        /// </summary>
        /// <param name="rules"></param>
        /// <param name="text"></param>
        /// <returns></returns>
        public static List<string> GetEnabledMatchValues(List<ExamCreator.ServiceClasses.Import.ImportRule> rules, string text)
        {
            var result = new List<string>();
            // Disabled rules are skipped. Every group of each rule's first match is appended,
            // whole match first, with nothing marking where one rule's values end. Multiline lets
            // ^ and $ match at each line. For example, ^(\d+)\) on "1) a\n2) b" adds "1)" and "1".
            foreach (var pattern in from x in rules where x.IsEnabled select x.RuleText)
            {
                if (Regex.IsMatch(text.Trim(), pattern, RegexOptions.Multiline))
                {
                    MatchCollection matchCollection = Regex.Matches(text.Trim(), pattern, RegexOptions.Multiline);
                    if (0 < matchCollection.Count)
                    {
                        for (int i = 0; i < matchCollection[0].Groups.Count; i++)
                            result.Add(matchCollection[0].Groups[i].Value);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// it puts every match of every enabled rule with its position in a list
        /// </summary>
        /// <param name="rules"></param>
        /// <param name="text"></param>
        /// <returns></returns>
        public static List<ExamCreator.ServiceClasses.Import.ImportOptions> GetEnabledMatches(List<ExamCreator.ServiceClasses.Import.ImportRule> rules, string text)
        {
            var result = new List<ExamCreator.ServiceClasses.Import.ImportOptions>();
            // Priority is the match offset in the trimmed text, not the original. Results stay
            // grouped by rule, not sorted by offset. For example, ^\d+\) on "1) a\n2) b" gives
            // (0,"1)") and (5,"2)").
            foreach (var pattern in from x in rules where x.IsEnabled select x.RuleText)
            {
                if (Regex.IsMatch(text.Trim(), pattern, RegexOptions.Multiline))
                {
                    MatchCollection matchCollection = Regex.Matches(text.Trim(), pattern, RegexOptions.Multiline);
                    if (0 < matchCollection.Count)
                    {
                        for (int i = 0; i < matchCollection.Count; i++)
                        {
                            result.Add(new ExamCreator.ServiceClasses.Import.ImportOptions()
                            {
                                Priority = matchCollection[i].Index,
                                Label = matchCollection[i].Value
                            });
                        }

                    }
                }
            }

            return result;
        }

        #endregion


        /// <summary>
        /// Paragraph2 and Heading questions start with three answers, Table2 with one, and other
        /// kinds with none.
        /// </summary>
        public Question2 CreateNode(string name, ExamCreator.DataClass.Exam exam, QuestionKind type)
        {
            var question = ExamFactory.CreateQuestion(type, false);
            question.ExamId = exam.Id;
            question.Name = name;
            if (type == QuestionKind.Paragraph2 || type == QuestionKind.Heading)
            {
                ExamFactory.AddAnswer(question); ExamFactory.AddAnswer(question); ExamFactory.AddAnswer(question);
            }
            else if (type == QuestionKind.Table2)
                ExamFactory.AddAnswer(question);
            return question;
        }

        /// <summary>
        /// For Heading and Paragraph2 the symbol is the element of ProtectedValue at index
        /// Answers.Count, so that index must lie within it. Table2 counts from 1, so two existing
        /// answers give "3". Every other kind gets "A".
        /// </summary>
        internal AnswerOption BuildAnswerItem(ExamCreator.DataClass.Question2 question)
        {
            var symbol = "A";
            if (question.Type == QuestionKind.Heading || question.Type == QuestionKind.Paragraph2)
                symbol = AppState.Instance.ProtectedValue[question.Answers.Count].ToString();
            else if (question.Type == QuestionKind.Table2)
                symbol = (question.Answers.Count + 1).ToString();

            return new AnswerOption() { Id = Guid.NewGuid(), Answer = "", QuestionId = question?.Id ?? Guid.Empty, Symbol = symbol };
        }
    }
}
