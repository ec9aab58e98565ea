using ExamCreator.ServiceClasses;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;

namespace ExamCreator.DataClass
{
    /// <summary>
    /// Rectangle with half-open edges, serialized under the short names d0 to d3.
    /// </summary>
    public class Bounds {
        [JsonProperty(PropertyName = "d0")]
        public double x {get;set;}
        [JsonProperty(PropertyName = "d1")]
        public double y {get;set;}
        [JsonProperty(PropertyName = "d2")]
        public double width {get;set;}
        [JsonProperty(PropertyName = "d3")]
        public double height {get;set;}

        public Bounds(double x, double y, double w, double h) {
            this.x = x; this.y = y; width = w; height = h;
        }
        /// <summary>
        /// Left and top edges count as inside, right and bottom do not: a 10 wide box at x=0 holds
        /// 0 but not 10.
        /// </summary>
        public bool Contains(double x, double y)
        {
            return x >= this.x && x < this.x + width &&
                   y >= this.y && y < this.y + height;
        }

        /// <summary>
        /// Edges may touch; a rectangle equal to this one counts as contained.
        /// </summary>
        public bool Contains(Bounds rect)
        {
            return x <= rect.x && y <= rect.y &&
                   (x + width) >= (rect.x + rect.width) &&
                   (y + height) >= (rect.y + rect.height);
        }
    }

    public class Exam : ObservableObject
    {
        [JsonProperty(PropertyName = "id")]
        public Guid RowID { get; set; }

        private string _categoryName = "";

        [JsonProperty(PropertyName = "name")]
        public string Title
        {
            get { return _categoryName; }
            set
            {
                // Only a real change of title on a locked exam switches the app into test mode.
                if (lockItemChange && _categoryName != value)
                {
                    AppState.EnableTestMode();
                }
                setProperty(ref _categoryName, value);
                sortKey = value;
            }
        }

        /// <summary>
        /// Holds mixed entries; ClearContent handles Exam3 and QuestionBlock and skips any other
        /// type.
        /// </summary>
        private ObservableCollection<object> _items = new ObservableCollection<object>();
        [JsonProperty(PropertyName = "items")]
        public ObservableCollection<object> items { get => _items; 
            set => setProperty(ref _items, value);
        }

        private ObservableCollection<Question2> _questions = new ObservableCollection<Question2>();
        [JsonProperty(PropertyName = "questions")]
        public ObservableCollection<Question2> questions
        {
            get { return _questions; }
            set
            {
                setProperty(ref _questions, value);
            }
        }

        private string _sortKey = "";

        [JsonIgnore]
        public string sortKey
        {
            get => _sortKey;
            set => setProperty(ref _sortKey, value);
        }

        /// <summary>
        /// Removes only the first question with the id; the loop breaks at once because the
        /// collection cannot change while it is enumerated.
        /// </summary>
        public void removeQuestion(Guid id)
        {
            foreach (Question2 q in questions)
            {
                if (id == q.Id)
                {
                    questions.Remove(q);
                    break;
                }
            }
        }

        /// <summary>
        /// Returns null when no question has the id.
        /// </summary>
        public Question2 findQuestion(Guid id)
        {
            foreach (Question2 q in questions)
            {
                if (id == q.Id) return q;
            }
            return null;
        }

        /// <summary>
        /// Items are released or cleared but stay in the list; only the direct questions are
        /// removed.
        /// </summary>
        public void ClearContent()
        {
            foreach (var o in items)
            {
                if (o is Exam3 exam3)
                    exam3.Release();
                else if (o is QuestionBlock block)
                    block.ClearContent();
            }
            foreach (var q in questions)
            {
                q.ClearContent();
            }
            questions.Clear();
        }

        public bool lockItemChange = true;

        [JsonProperty(PropertyName = "testId")]
        public Guid testId { get; set; } = Guid.Empty;

        [JsonProperty(PropertyName = "caseStudy")]
        public string caseStudy { get; set; } = "";

        public Exam(bool _lockItemChange = true)
        {
            lockItemChange = _lockItemChange;


            items = new ObservableCollection<object>();
            questions = new ObservableCollection<Question2>();
        }

        /// <summary>
        /// Copies identity and text fields only; the copy starts with empty items and questions.
        /// </summary>
        public Exam(Exam exam)
        {
            RowID = exam.RowID;
            // lockItemChange is still true here, so copying a title that differs from the empty
            // default triggers test mode.
            Title = exam.Title;
            testId = exam.testId;
            caseStudy = exam.caseStudy;

            items = new ObservableCollection<object>();
            questions = new ObservableCollection<Question2>();
        }

        ~Exam()
        {
            questions.Clear();
        }

        public int getQuestionsCount()
        {
            int cnt = 0;
            // Counts marks, not questions: two questions with 3 marks each give 6.
            foreach (Question2 q in questions) cnt += q.Dependencies.MarksCount;
            return cnt;
        }

        /// <summary>
        /// True only when the exam has no direct questions and no block in items has any children.
        /// </summary>
        public bool lempty()
        {
            int cnt = 0;
            foreach (var o in items) { if (o is QuestionBlock block) cnt += block.Children.Count; }

            if (questions.Count == 0 && cnt == 0) return true;
            return false;
        }

        public void clearChildsAnswers()
        {
            foreach (var q in questions)
            {
                q.ReadPlainText();
            }
        }
    }
}
