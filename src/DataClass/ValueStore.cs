using ExamCreator.ServiceClasses;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ExamCreator.DataClass
{
    /// <summary>
    /// The attributes read for one text run or image of a PDF page: Rank is the page number,
    /// IsEnabled marks an image already placed in the text.
    /// </summary>
    public class ValueStore
    {
        public int Rank { get; set; }
        public bool IsEnabled { get; set; }
        public List<StringPair> Items { get; set; } = new List<StringPair>();

        public StringPair FindItem(string key)
        {
            return Items.FirstOrDefault(x => x.Key == key);
        }

        public string GetValue(string key)
        {
            return FindItem(key)?.Value;
        }
    }

    /// <summary>
    /// One line of a PDF: its text, its top on the pages laid one under another (Score) and its
    /// page (Id). Lines sort by their top.
    /// </summary>
    public class ScoreRecord : IComparable<ScoreRecord>
    {
        public string Name { get; set; }
        public double Score { get; set; }
        public int Id { get; set; }

        public int CompareTo(ScoreRecord other)
        {
            return Score.CompareTo(other.Score);
        }
    }
}
