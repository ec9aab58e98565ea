/*
 * Holds an exam's questions, sections, image gallery and a WPF FlowDocument. Create gives a new
 * exam a fresh Guid. Release tears it down by clearing each question's content and resetting each
 * section before emptying both collections and dropping the document.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Documents;

namespace ExamCreator.DataClass
{
    public class Exam3 : QuestionBlock
    {
        #region Properties
        public string Title3 { get; set; }

        public FlowDocument Document { get; set; }

        public ObservableCollection<ContentNode> Sections { get; set; } = new ObservableCollection<ContentNode>();

        public ExamCreator.ServiceClasses.ImageGallery Service { get; set; } = new ServiceClasses.ImageGallery();
        #endregion

        #region Constructor
        /// <summary>
        /// The base constructor always gets true; the argument only sets TrackChanges afterwards.
        /// </summary>
        public Exam3(bool _trackChanges = true)
            :base(true)
        {
            TrackChanges = _trackChanges;

            // FlowDocument is a dispatcher-bound WPF object, so it is created on the application's
            // UI thread; Application.Current must exist, and Invoke blocks until the document is
            // built.
            Application.Current.Dispatcher.Invoke(delegate
            {
                Document = new FlowDocument();
            });

        }
        #endregion

        #region Methods
        public static Exam3 Create(string title)
        {
            Exam3 e = new Exam3(true);
            e.Id = Guid.NewGuid();
            // The title goes into Title, not Title3.
            e.Title = title;
            return e;
        }

        public void Release()
        {
            foreach (var question in Questions)
                question.ClearContent();

            // Contents are released first, because the Clear calls below drop the only references
            // this object holds.
            foreach (var section in Sections)
                section.Reset();

            Questions.Clear();
            Sections.Clear();
            Document = null;
        }
        #endregion
    }
}
