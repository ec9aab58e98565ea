/*
 * Maps a bool to a WPF binding opacity: true gives fully opaque 1.0, false gives half-transparent
 * 0.5.
 */
using System;
using System.Windows.Data;

namespace ExamCreator.Converters
{
	// Ezzel állítjuk be az áttetszőséget egy logikai érték alapján.
	public class BoolToOpacityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return (bool)value ? 1.0 : 0.5;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Opacity can't be turned back into a bool, so use this converter only in one-way
			// bindings.
			throw new NotSupportedException();
		}
	}
}
