/*
 * Bindable search criteria shared through AppState.Filter: a keyword, a derived HasKeyword flag
 * and a level, each raising change notifications through setProperty.
 */
using ExamCreator.ServiceClasses;
using System;

namespace ExamCreator.DataClass
{
    public class SearchFilter : ObservableObject
    {
        private string _keyword = null;
        public string Keyword
        {
            get { return _keyword; }
            // HasKeyword is recomputed on every set, so null and "" both give false, while " "
            // gives true.
            set
            {
                this.setProperty<string>(ref _keyword, value, "Keyword");
                HasKeyword = !String.IsNullOrEmpty(value);
            }
        }
        private bool _hasKeyword = false;
        public bool HasKeyword { get { return _hasKeyword; } set { this.setProperty<bool>(ref _hasKeyword, value, "HasKeyword"); } }
        private int _level = 0;
        public int Level
        {
            get { return _level; }
            set
            {
                this.setProperty<int>(ref _level, value, "Level");
            }
        }


    }
}
