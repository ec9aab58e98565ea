/*
 * JSON records for questions, sections and exams in the V8 format. Each record has a ToRecord
 * method that builds the matching model object and gives it a new Guid. Question2.ToRecord copies
 * the plain fields and moves AnswerGuids into the image dependencies. It then fills the answers
 * according to the question kind, rendering HTML answers on the WPF dispatcher. Exam.ToRecord
 * returns an exam whose section list starts empty, and TrimCaseStudy is a separate step that
 * ToRecord does not run.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ExamCreator.DataClass.File_Formats.V8
{
    /// <summary>
    ///     问题
    /// </summary>
    public class Question2
    {
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        /// <summary>
        ///     问题的名字
        /// </summary>
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        ///     问题的类型
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        public int Type { get; set; }

        /// <summary>
        ///     问题所属的 Section
        /// </summary>
        [JsonProperty(PropertyName = "section")]
        public Section2 Section { get; set; }

        /// <summary>
        ///     问题的题干是否加密
        /// </summary>
        [JsonProperty(PropertyName = "isCrypt")]
        public bool IsCrypt { get; set; }

        /// <summary>
        ///     问题的题干
        /// </summary>
        [JsonProperty(PropertyName = "question")]
        public string Text { get; set; }

        /// <summary>
        ///     问题的 Case study
        /// </summary>
        [JsonProperty(PropertyName = "caseStudy")]
        public string CaseStudy { get; set; }

        /// <summary>
        ///     （内部数据）Case study 的字符串
        /// </summary>
        [JsonIgnore] public string TrimmedCaseStudy { get; set; }

        /// <summary>
        ///     问题的解析
        /// </summary>
        [JsonProperty(PropertyName = "explanation")]
        public string Explanation { get; set; }

        /// <summary>
        ///     问题的正确答案
        /// </summary>
        [JsonProperty(PropertyName = "rightAnswers")]
        public string RightAnswers { get; set; }

        [JsonProperty(PropertyName = "examId")]
        public int ExamId { get; set; }

        [JsonProperty(PropertyName = "testletId")]
        public int TestletId { get; set; }

        /// <summary>
        ///     问题的备选答案列表
        /// </summary>
        [JsonProperty(PropertyName = "answers")]
        public List<AnswerRecord> Answers { get; set; } = new List<AnswerRecord>();

        /// <summary>
        ///     内部数据： 问题的 GUID
        /// </summary>
        [JsonIgnore] public Guid Guid { get; set; }

        /// <summary>
        ///     内部数据： 问题的正确答案
        /// </summary>
        [JsonIgnore]
        public List<Guid> AnswerGuids { get; set; } = new List<Guid>();


        internal DataClass.Question2 ToRecord()
        {
            // The new Guid is kept on this record and used below as the QuestionId of every option
            // built, so the options and the question share one id; calling again makes a new id.
            Guid = Guid.NewGuid();

            // The int Type is cast to QuestionKind without a check; C# allows any int here, so a
            // value with no matching member passes through unchanged. ImageId is set to
            // Guid.Empty.
            var thisQuestion = new DataClass.Question2(true)
            {
                Id              = Guid,
                Prompt          = this.Text,
                Explanation     = this.Explanation,
                RightAnswers    = this.RightAnswers,
                IsEncrypted     = this.IsCrypt,
                Type            = (QuestionKind) this.Type,
                ImageId         = Guid.Empty,
                Name            = Name
            };


            // The Guids in AnswerGuids are added to the image dependencies, not to the answer
            // list.
            foreach (var rar in this.AnswerGuids)
                thisQuestion.Dependencies.Images.Add(rar);


            // Only these two kinds copy the JSON answers. Table2 builds a single option from
            // RightAnswers, and any other kind adds no answers here.
            if (thisQuestion.Type == QuestionKind.Paragraph2 ||
                thisQuestion.Type == QuestionKind.Heading)
                foreach (var rar in this.Answers)
                {
                    var option = rar.ToModel();
                    // FlowDocument is a WPF DispatcherObject bound to the thread that creates it,
                    // so it is built on the UI thread. Invoke is synchronous, so a background
                    // caller waits until the conversion is done.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        option.Document = ServiceClasses.FlowDocumentHelper.HtmlToFlowDocument(option.Answer);
                    });
                    // This ties the option to the new question's Guid, not to the integer ids from
                    // the JSON.
                    option.QuestionId = thisQuestion.Id;
                    thisQuestion.Answers.Add(option);
                }
            else if (thisQuestion.Type == QuestionKind.Table2)
            {
                // For Table2 the JSON answers are ignored. The whole RightAnswers string becomes
                // the one option's text, and the option gets its own random Guid while pointing at
                // this question.
                var blank = new AnswerOption
                {
                    Id = Guid.NewGuid(),
                    QuestionId = thisQuestion.Id,
                    Answer = thisQuestion.RightAnswers
                };

                thisQuestion.Answers.Add(blank);
            }


            return thisQuestion;
        }

        internal void TrimCaseStudy()
        {
            // The HTML is stripped first and the result trimmed afterwards, so whitespace left
            // behind by removed tags is trimmed too. Until this runs, TrimmedCaseStudy keeps
            // whatever was last assigned, null on a fresh record.
            TrimmedCaseStudy = ServiceClasses.TextUtilities.StripHtml(this.CaseStudy).Trim();
        }
    }


    /// <summary>
    ///     Section
    /// </summary>
    public class Section2
    {
        /// <summary>
        ///     Section 的 ID 号
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }


        /// <summary>
        ///     Section 的名称
        /// </summary>
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        ///     Section 在这个考试中的排序序号
        /// </summary>
        [JsonProperty(PropertyName = "counter")]
        public int Counter { get; set; }


        /// <summary>
        ///     （内部数据）Section 的用于全局识别的 GUID 号
        /// </summary>
        [JsonIgnore] public Guid Guid { get; set; }


        /// <summary>
        ///     把这个 Section 记录转换成真正的 Section2 对象。
        /// </summary>
        /// <returns>转换得到的 Section2 对象</returns>
        internal DataClass.Section2 ToRecord()
        {
            // As with questions, the new Guid stays on this record, and each call replaces it.
            // Counter keeps the section's order within the exam.
            Guid = Guid.NewGuid();
            return new DataClass.Section2
            {
                Counter = Counter,
                Id = Guid,
                Name = Name
            };
        }
    }


    /// <summary>
    ///     测试
    /// </summary>
    public class Exam
    {
        /// <summary>
        ///     测试的 ID
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        /// <summary>
        ///     测试的名字
        /// </summary>
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        ///     考试的编号
        /// </summary>
        [JsonProperty(PropertyName = "number")]
        public string Number { get; set; }

        /// <summary>
        ///     考试及格要求分数
        /// </summary>
        [JsonProperty(PropertyName = "passingScore")]
        public int PassingScore { get; set; }

        /// <summary>
        ///     考试限制分钟数
        /// </summary>
        [JsonProperty(PropertyName = "timeLimitMinutes")]
        public int TimeLimitMinutes { get; set; }

        /// <summary>
        ///     考试描述
        /// </summary>
        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        /// <summary>
        ///     考试文件名
        /// </summary>
        [JsonProperty(PropertyName = "fileName")]
        public string FileName { get; set; }

        /// <summary>
        ///     考试版本
        /// </summary>
        [JsonProperty(PropertyName = "testVersion")]
        public string TestVersion { get; set; }

        [JsonProperty(PropertyName = "dateDate")]
        public string Date { get; set; }

        /// <summary>
        ///     考试的作者
        /// </summary>
        [JsonProperty(PropertyName = "examAuthor")]
        public string Author { get; set; }


        /// <summary>
        ///     默认的初始化组件
        /// </summary>
        public Exam()
        {
            // Every string starts out empty rather than null, so fields missing from the JSON read
            // as "" after Newtonsoft fills the rest.
            Id = 0;
            Name = "";
            Number = "";
            PassingScore = 0;
            TimeLimitMinutes = 0;
            Description = "";
            FileName = "";
            TestVersion = "";
            Date = "";
            Author = "";
        }


        /// <summary>
        ///     把这个 Exam 记录转换成真正的 Exam2 对象。
        /// </summary>
        /// <returns>转换得到的 Exam2 对象</returns>
        internal Exam2 ToRecord()
        {
            // PassingScore is written into MaxPoints, and the date string is passed through as it
            // is, without parsing. The exam gets a random Guid and the Local state. Its Sections
            // collection is new and empty; sections are not converted here.
            var exam = new Exam2(true)
            {
                Author = Author,
                ExamDate = Date,
                Number = Number,
                Name = Name,
                TestVersion = TestVersion,
                TimeLimitMinutes = TimeLimitMinutes,
                MaxPoints = PassingScore,
                Id = Guid.NewGuid(),
                Description = Description,
                State = ExamState.Local,
                Sections = new ObservableCollection<DataClass.Section2>()
            };
            return exam;
        }
    }
}
