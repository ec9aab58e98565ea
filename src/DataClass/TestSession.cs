/*
 * Defines a rectangle type stored under short JSON names, and Exam, which holds direct questions
 * in Questions and other objects in the untyped Items list. Exam's Title setter enables test mode
 * on a real change while TrackChanges is set, and copies the title into sortKey, which is left out
 * of JSON. Clearing, emptiness checks and counting each walk Questions, Items or both in different
 * ways, as noted at each method.
 */
using ExamCreator.ServiceClasses;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;

namespace ExamCreator.DataClass
{
    /// <summary>
    /// X and Y are inclusive edges. X+Width and Y+Height are exclusive for point tests and
    /// inclusive for containment.
    /// </summary>
    public class Bounds {
        [JsonProperty(PropertyName = "d0")]
        public double X {get;set;}
        [JsonProperty(PropertyName = "d1")]
        public double Y {get;set;}
        [JsonProperty(PropertyName = "d2")]
        public double Width {get;set;}
        [JsonProperty(PropertyName = "d3")]
        public double Height {get;set;}

        public Bounds(double x, double y, double w, double h) {
            X = x; Y = y; Width = w; Height = h;
        }
        /// <summary>
        /// With X=0 and Width=10, x=0 is inside and x=10 is outside.
        /// </summary>
        public bool Contains(double x, double y)
        {
            return x >= X && x < X + Width &&
                   y >= Y && y < Y + Height;
        }

        /// <summary>
        /// Edges may coincide, so a rectangle contains an equal copy of itself.
        /// </summary>
        public bool Contains(Bounds rect)
        {
            return X <= rect.X && Y <= rect.Y &&
                   (X + Width) >= (rect.X + rect.Width) &&
                   (Y + Height) >= (rect.Y + rect.Height);
        }

        /// <summary>
        /// True when the two rectangles share some area; touching edges do not count.
        /// </summary>
        public bool IntersectsWith(Bounds rect)
        {
            // Spans [0,10) and [10,20) on X give 10 < 10, which is false, so they do not
            // intersect.
            return rect.X < X + Width && X < rect.X + rect.Width &&
                   rect.Y < Y + Height && Y < rect.Y + rect.Height;
        }
    }

    public class Exam : ObservableObject
    {
        [JsonProperty(PropertyName = "id")]
        public Guid Id { get; set; }

        private string _categoryName = "";

        [JsonProperty(PropertyName = "name")]
        public string Title
        {
            get { return _categoryName; }
            set
            {
                // The old title is compared before setProperty replaces it. Assigning the same
                // title neither enables test mode nor changes sortKey's value.
                if (TrackChanges && _categoryName != value)
                {
                    AppState.EnableTestMode();
                }
                setProperty(ref _categoryName, value);
                sortKey = value;
            }
        }

        /// <summary>
        /// Items holds plain objects. Only Exam3 and QuestionBlock entries get special handling in
        /// ClearContent, and only QuestionBlock entries in IsEmpty.
        /// </summary>
        private ObservableCollection<object> _items = new ObservableCollection<object>();
        [JsonProperty(PropertyName = "items")]
        public ObservableCollection<object> Items { get => _items; 
            set => setProperty(ref _items, value);
        }

        private ObservableCollection<Question2> _questions = new ObservableCollection<Question2>();
        [JsonProperty(PropertyName = "questions")]
        public ObservableCollection<Question2> Questions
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
        /// Only the first question with the id is removed. Breaking right after Remove keeps the
        /// loop from advancing an enumerator over the changed collection, which would throw
        /// InvalidOperationException.
        /// </summary>
        public void removeQuestion(Guid id)
        {
            foreach (Question2 q in Questions)
            {
                if (id == q.Id)
                {
                    Questions.Remove(q);
                    break;
                }
            }
        }

        /// <summary>
        /// Returns null when no direct question has the id. Questions inside blocks in Items are
        /// not searched.
        /// </summary>
        public Question2 findQuestion(Guid id)
        {
            foreach (Question2 q in Questions)
            {
                if (id == q.Id) return q;
            }
            return null;
        }

        /// <summary>
        /// Exam3 items are released and QuestionBlock items cleared, but all of them stay in Items.
        /// Only Questions is emptied.
        /// </summary>
        public void ClearContent()
        {
            foreach (var o in Items)
            {
                if (o is Exam3 exam3)
                    exam3.Release();
                else if (o is QuestionBlock block)
                    block.ClearContent();
            }
            foreach (var q in Questions)
            {
                q.ClearContent();
            }
            Questions.Clear();
        }

        public bool TrackChanges = true;

        [JsonProperty(PropertyName = "testId")]
        public Guid TestId { get; set; } = Guid.Empty;

        [JsonProperty(PropertyName = "caseStudy")]
        public string caseStudy { get; set; } = "";

        /// <summary>
        /// Raises change notifications for every property, so views show values set in code.
        /// </summary>
        public void Refresh()
        {
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Fresh collections go through the setters and replace the ones made by the field
        /// initializers.
        /// </summary>
        public Exam(bool _lockItemChange = true)
        {
            TrackChanges = _lockItemChange;


            Items = new ObservableCollection<object>();
            Questions = new ObservableCollection<Question2>();
        }

        /// <summary>
        /// Only scalar fields are copied. The source's Items and Questions are neither shared nor
        /// copied, so the copy starts with none.
        /// </summary>
        public Exam(Exam exam)
        {
            Id = exam.Id;
            // TrackChanges is still true here, so copying a title that differs from the empty
            // default triggers test mode.
            Title = exam.Title;
            TestId = exam.TestId;
            caseStudy = exam.caseStudy;

            Items = new ObservableCollection<object>();
            Questions = new ObservableCollection<Question2>();
        }

        ~Exam()
        {
            Questions.Clear();
        }

        /// <summary>
        /// Counts Dependencies, not questions, and only for direct questions. Two questions with 3
        /// and 0 dependencies give 3.
        /// </summary>
        public int getQuestionsCount()
        {
            int cnt = 0;
            foreach (Question2 q in Questions) cnt += q.Dependencies.Count;
            return cnt;
        }

        /// <summary>
        /// Only direct questions and the questions of QuestionBlock items count. An exam whose
        /// Items hold only Exam3 objects is reported empty.
        /// </summary>
        public bool IsEmpty()
        {
            int cnt = 0;
            foreach (var o in Items) { if (o is QuestionBlock block) cnt += block.Questions.Count; }

            if (Questions.Count == 0 && cnt == 0) return true;
            return false;
        }

        /// <summary>
        /// Calls ReadPlainText on each direct question. Questions inside blocks in Items are not
        /// touched.
        /// </summary>
        public void clearChildsAnswers()
        {
            foreach (var q in Questions)
            {
                q.ReadPlainText();
            }
        }
    }
}
