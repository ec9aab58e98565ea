using System;
using System.Globalization;
using System.Windows.Data;

namespace ExamCreator.Converters
{
	/// <summary>
	/// MappingCanvas's line ends: values are an area's position (Canvas.Left or Top) and its size
	/// (ActualWidth or Height); the result is the area's centre on that axis.
	/// </summary>
	public class CenterPointConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			if (values.Length < 2 || !(values[0] is double position) || !(values[1] is double size))
				return 0.0;
			return (double.IsNaN(position) ? 0.0 : position) + size / 2;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
