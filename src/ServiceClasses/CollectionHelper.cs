/*
 * Finds an exam in an observable collection by its Guid and returns the first exam whose Id
 * matches, or null when none does.
 */
using System;
using System.Collections.ObjectModel;
using ExamCreator.DataClass;

namespace ExamCreator.ServiceClasses
{
    public class CollectionHelper
    {
        public static ExamCreator.DataClass.Exam FindById(ObservableCollection<ExamCreator.DataClass.Exam> exams, Guid examId)
        {
            foreach (var exam in exams)
                if (exam.Id == examId) return exam;

            return null;
        }
    }
}
