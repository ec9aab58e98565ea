/*
 * Defines a question block with a title, a capacity of 20 by default and a list of Question2
 * items, plus QuestionLink, which pairs a question with a field name.
 */
using System;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using ExamCreator.ServiceClasses;

namespace ExamCreator.DataClass {

    /// <summary>
    /// Question block of an exam; Title changes made while TrackChanges is set switch the app
    /// into test mode.
    /// </summary>
    public class QuestionBlock : ObservableObject {
        public Guid Id { get; set; }

        private string  _caseName = "";
        public string Title { get => _caseName;
            set {
                // The comparison uses the old title, because setProperty stores the new one only
                // afterwards.
                if (TrackChanges && _caseName != value)
                {
                    AppState.EnableTestMode();
                }
                setProperty(ref _caseName, value);
                // sortKey follows every title assignment, so renaming "A" to "B" sets sortKey to
                // "B". sortKey is left out of JSON.
                sortKey = value;
            }
        }

        private ObservableCollection<Question2> _questions = new ObservableCollection<Question2>();
        public ObservableCollection<Question2> Questions { get => _questions;
            set => setProperty(ref _questions, value);
        }

        private string _sortKey = "";
        [JsonIgnore]
        public string sortKey { get =>  _sortKey;
            set => setProperty(ref _sortKey, value);
        }

        public bool TrackChanges = true;

        public int Capacity { get; set; } = 20;

        /// <summary>
        /// Passing false lets Title be assigned without enabling test mode.
        /// </summary>
        public QuestionBlock(bool _lockItemChange=true) { TrackChanges = _lockItemChange; }

        /// <summary>
        /// Each question clears its own content before the list is emptied.
        /// </summary>
        internal void ClearContent() {
            foreach (var q in Questions) q.ClearContent();
            Questions.Clear();
        }
    }

    public class QuestionLink
    {
        public Question2 Question { get; set; }
        public string Field { get; set; }
    }

}
