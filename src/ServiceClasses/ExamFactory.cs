/*
 * Builds and edits the in-memory exam tree. An Exam2 keeps Exam entries in its Questions list,
 * plus Sections. Each Exam keeps loose Question2 items and an Items list of QuestionBlock and
 * Exam3 entries, and question blocks hold Question2 items with AnswerOption children. Create
 * methods return detached objects with fresh Guids, Add methods create an object and attach it to
 * a parent, and Remove methods detach. CreateQuestion reads AppState.Instance.SelectedExam, so an
 * exam must be selected before any question is made.
 */
using ExamCreator.DataClass;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ExamCreator.ServiceClasses
{
    public class ExamFactory
    {
        private static ExamFactory instance;

        /// <summary>
        /// Creates the shared ExamFactory on the first read and returns that same object on every
        /// later read.
        /// </summary>
        public static ExamFactory Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ExamFactory();
                }
                return instance;
            }
        }

        public static Exam2 CreateDefaultExam()
        {
            Exam2 empytTest = new Exam2(true)
            {
                Id = Guid.NewGuid(),
                Name = global::ExamCreator.Properties.Resources.Text_NewTestName
            };

            // The Exam is filled in and attached before the question set, because AddQuestionSet
            // adds to that Exam's Items.
            Exam _exam = ExamFactory.AddExam(empytTest, global::ExamCreator.Properties.Resources.Text_Exam);
            QuestionBlock _questionSet = ExamFactory.AddQuestionSet(_exam, global::ExamCreator.Properties.Resources.Text_QuestionSet);
            empytTest.Sections.Add(ExamFactory.CreateSection(global::ExamCreator.Properties.Resources.Text_DefaultSection));
            return empytTest;
        }
        public static Exam CreateExam(String examName, Boolean isChangedState = true)
        {
            return new Exam(isChangedState)
            {
                Id = Guid.NewGuid(),
                Title = examName
            };
        }
        public static Exam3 CreateTextBlock(String textBlockName, Boolean isChangedState = true)
        {
            return new Exam3(isChangedState)
            {
                Id = Guid.NewGuid(),
                Title = textBlockName
            };
        }
        public static QuestionBlock CreateQuestionSet(String testQuestionSetName, Boolean isChangedState = true)
        {
            return new QuestionBlock(isChangedState)
            {
                Id = Guid.NewGuid(),
                Title = testQuestionSetName,

            };
        }
        public static Question2 CreateQuestion(QuestionKind typeQuestion, Boolean isChangedState = true)
        {
            Question2 newQuestion = new Question2(isChangedState)
            {
                Id = Guid.NewGuid(),
                Name = global::ExamCreator.Properties.Resources.Text_Question,
                Type = typeQuestion,
                QuestionText = "",
                Prompt = "",
                Explanation = "",
                SectionLink = AppState.Instance.SelectedExam.GetOrCreateDefaultSection()
                
            };

            // The starting answer count depends on the type: Heading and Paragraph2 get three
            // options, Table2 gets one, and other kinds get none. Type must already be set, as the
            // initializer does, because AddAnswer branches on it.
            if(typeQuestion == QuestionKind.Paragraph2 || typeQuestion == QuestionKind.Heading) {
                AddAnswer(newQuestion);
                AddAnswer(newQuestion);
                AddAnswer(newQuestion);
            }
            else if(typeQuestion == QuestionKind.Table2) {
                AddAnswer(newQuestion);
            }

            // Runs after the answers are attached, so validation sees the final answer list.
            newQuestion.Validate();
            return newQuestion;
        }

        public static Section2 CreateSection(string testSectionName)
        {
            return new Section2()
            {
                Id = Guid.NewGuid(),
                Name = testSectionName
            };
        }

        public static Exam AddExam(Exam2 test, string testExamName)
        {
            Exam testExam = CreateExam(testExamName, true);
            // The Exam takes its Exam2's Id in place of the fresh Guid from CreateExam, so both
            // objects share one Id.
            testExam.Id = test.Id;
            test.Questions.Add(testExam);
            return testExam;
        }

        public static QuestionBlock AddQuestionSet(Exam testExam, string testQuestionSetName)
        {
            QuestionBlock testQuestionSet = CreateQuestionSet(testQuestionSetName, true);

            // Loose questions are wrapped into an extra question set placed ahead of the new one.
            // For example, an exam with 3 loose questions ends with two blocks in Items: the first
            // holds those 3 and the second is empty.
            if (0 < testExam.Questions.Count)
            {
                //move existing questions into a first question set
                QuestionBlock testQuestionSetFirst = CreateQuestionSet(global::ExamCreator.Properties.Resources.Text_QuestionSet, true);
                testQuestionSetFirst.Questions = new ObservableCollection<Question2>(testExam.Questions);
                // The block already has its own copied collection, so the exam's Questions is
                // replaced with an empty one and the moved questions remain only in the first
                // block.
                testExam.Questions = new ObservableCollection<Question2>();
                testExam.Items.Add(testQuestionSetFirst);
            }
            testExam.Items.Add(testQuestionSet);

            return testQuestionSet;
        }

        public static Question2 AddQuestion(QuestionBlock testQuestionSet, QuestionKind typeQuestion)
        {
            // The number comes from the block's count before adding, so a block with 2 questions
            // names the new one Question 3. This replaces the resource name set by CreateQuestion.
            string questionName = String.Format("Question {0}", testQuestionSet.Questions.Count + 1);
            Question2 question = CreateQuestion(typeQuestion, true);
            question.Parent = testQuestionSet;
            question.Name = questionName;
            testQuestionSet.Questions.Add(question);

            return question;
        }

        public static AnswerOption CreateAnswer(string answerLetter = "A")
        {
            return new AnswerOption()
            {
                Id = Guid.NewGuid(),
                Answer = "",
                Symbol = answerLetter
            };
        }

        public static AnswerOption AddAnswer(Question2 testQuestion)
        {
            // Starts with symbol A and is renumbered by type. For kinds other than Heading,
            // Paragraph2 and Table2, the option keeps A and is returned without being added to
            // Answers.
            AnswerOption testAnswer = CreateAnswer("A");
            testAnswer.QuestionId = testQuestion.Id;
            if (testQuestion.Type == QuestionKind.Heading || testQuestion.Type == QuestionKind.Paragraph2)
            {
                // The symbol is the character of ProtectedValue at the current answer count, so
                // the first three options take positions 0, 1 and 2. The count must stay below its
                // length or the indexing throws.
                testAnswer.Symbol = AppState.Instance.ProtectedValue[testQuestion.Answers.Count].ToString();
                testQuestion.Answers.Add(testAnswer);
            }
            else if (testQuestion.Type == QuestionKind.Table2)
            {
                // Table2 options are numbered from 1 by position, so with 2 existing answers the
                // new one gets 3.
                testAnswer.Symbol = (testQuestion.Answers.Count + 1).ToString();
                testQuestion.Answers.Add(testAnswer);
            }
            return testAnswer;
        }

        public static Exam3 AddTextBlock(Exam testExam, string textBlockName)
        {
            Exam3 textBlock = CreateTextBlock(textBlockName, true);

            // Loose questions move into a leading question set, as in AddQuestionSet, and end up
            // ahead of the text block in Items.
            if (0 < testExam.Questions.Count)
            {
                //move existing questions into a first question set
                QuestionBlock testQuestionSetFirst = CreateQuestionSet(global::ExamCreator.Properties.Resources.Text_QuestionSet, true);
                testQuestionSetFirst.Questions = new ObservableCollection<Question2>(testExam.Questions);
                testExam.Questions = new ObservableCollection<Question2>();
                testExam.Items.Add(testQuestionSetFirst);
            }            
            testExam.Items.Add(textBlock);

            return textBlock;
        }

        public static void RemoveExam(Exam2 test, Exam testExam)
        {
            test.Questions.Remove(testExam);
            testExam.ClearContent();
            testExam = null;
        }

        public static void RemoveTextBlock(Exam testExam, Exam3 textBlock)
        {
            // With a null exam nothing happens, and the text block is not released either.
            if (testExam != null)
            {
                testExam.Items.Remove(textBlock);
                textBlock.Release();
                textBlock = null;
            }
        }

        public static void RemoveQuestionSet(Exam testExam, QuestionBlock testQuestionSet)
        {
            if (testExam != null)
            {
                testExam.Items.Remove(testQuestionSet);
                testQuestionSet.ClearContent();
                testQuestionSet = null;
            }
        }

        public static void RemoveQuestion(QuestionBlock testQuestionSet, Question2 question)
        {
            if (testQuestionSet != null)
            {
                // A question that is not in the block is ignored by Remove, and no content cleanup
                // runs on the removed question.
                testQuestionSet.Questions.Remove(question);
            }
        }

        public static Section2 AddSection(Exam2 test, string sectionName)
        {
            Section2 testSection = CreateSection(sectionName);
            test.Sections.Add(testSection);
            return testSection;
        }
    }
}
