using System;
using System.Collections;
using System.Globalization;
using System.Windows.Data;

namespace ExamCreator.Converters
{
	/// <summary>
	/// DocumentTreeView's exam node: values are the exam's Items and Questions; the result lists
	/// both, in that order, and follows changes to either collection.
	/// </summary>
	public class CompositeCollectionConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			CompositeCollection res = new CompositeCollection();
			foreach (object value in values)
				res.Add(new CollectionContainer { Collection = value as IEnumerable });
			return res;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
