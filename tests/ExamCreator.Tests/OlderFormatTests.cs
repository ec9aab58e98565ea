/*
 * Calls the non-public ExamFile.ContainsImage through reflection to show that an image counts as
 * used when its marker appears in a question header or a section description, even if the exam has
 * no other entries.
 */
using System;
using System.Reflection;
using ExamCreator.DataClass;
using ExamCreator.DataClass.File_Formats;
using ExamCreator.DataClass.File_Formats.V11;
using Xunit;

namespace ExamCreator.Tests
{
    public class OlderFormatTests
    {
        private static bool ContainsImage(ExamFile file, ImageItem image)
        {
            // The lookup is by name and binding flags, so renaming the method or changing its
            // visibility makes method null and the test fail.
            MethodInfo method = typeof(ExamFile).GetMethod("ContainsImage", BindingFlags.Instance | BindingFlags.NonPublic);
            return (bool)method.Invoke(file, new object[] { image });
        }

        [Fact]
        public void ImageUsedByAQuestionOrSectionCountsAsUsedWithoutExamEntries()
        {
            var image = new ImageItem { Id = Guid.NewGuid() };
            // The marker embeds the Guid in its default hyphenated form, so the search must match
            // that exact text.
            string marker = "[@_img_" + image.Id + "_@]";

            var byQuestion = new ExamFile { Info = new ExamInfo() };
            byQuestion.Questions.Add(new QuestionItem { Header = "<p>See " + marker + "</p>" });
            var bySection = new ExamFile { Info = new ExamInfo() };
            bySection.Options.Add(new ExamSection { Description = marker });
            var unused = new ExamFile { Info = new ExamInfo() };
            unused.Questions.Add(new QuestionItem { Header = "<p>No image</p>" });

            Assert.True(ContainsImage(byQuestion, image));
            Assert.True(ContainsImage(bySection, image));
            Assert.False(ContainsImage(unused, image));
        }
    }
}
