/*
 * Turns bound values into display values for WPF: a date string is parsed and written back as
 * "yyyy-MM-dd" text, a QuestionKind becomes an icon kind or a label from Resources, and an exam
 * tree item gets an icon chosen first by its runtime type and then, for Question2, by its kind.
 * The converters keep no state, so one instance can serve many bindings.
 */
using ExamCreator.DataClass;
using ExamCreator.Properties;
using ExamCreator.ServiceClasses;
using System;
using System.Windows.Data;

namespace ExamCreator.Converters
{
	public class DateFormatConverter: IValueConverter
	{
		/// <summary>
		/// A value that is not a string reaches the parser as null, since the as cast gives null
		/// instead of throwing.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
            return ImageUtility.ParseDateExact("yyyy-MM-dd", value as string);
		}

		/// <summary>
		/// Uses the same pattern that Convert reads, so a round trip keeps the text form; a null or
		/// non-DateTime value throws on the cast.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
            return ((DateTime)value).ToString("yyyy-MM-dd");
        }
	}

	public class ItemKindToIconConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// A null value throws on this cast; kinds outside the six cases fall through to the
			// fallback icon below.
			switch ((QuestionKind)value)
			{
				case QuestionKind.Heading:
					return (Material.Icons.MaterialIconKind)5562;
				case QuestionKind.Paragraph2:
					return (Material.Icons.MaterialIconKind)1685;
				case QuestionKind.Table2:
					return (Material.Icons.MaterialIconKind)6654;
				case QuestionKind.Image2:
					return (Material.Icons.MaterialIconKind)2231;
				case QuestionKind.Note:
					return (Material.Icons.MaterialIconKind)7059;
				case QuestionKind.Footer:
					return (Material.Icons.MaterialIconKind)2293;
			}
			return (Material.Icons.MaterialIconKind)1198;

		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}

	public class ItemKindToResourceConverter:IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			switch ((QuestionKind)value)
			{
				case QuestionKind.Heading:
					return Resources.LabelMultipleChoiceSingleAnswer;
				case QuestionKind.Paragraph2:
					return Resources.LabelMultipleChoiceMultipleAnswers;
				case QuestionKind.Table2:
					return Resources.Label_FillInTheBlank;
				case QuestionKind.Image2:
					return Resources.Label_PointAndShoot;
				case QuestionKind.Note:
					return Resources.Label_HotArea;
				case QuestionKind.Footer:
					return Resources.Label_DragAndDrop;
			}
			// This literal does not come from Resources, so it is not localized.
			return "Unknown";
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Writing back to the source throws, so this converter fits one-way bindings only.
			throw new NotImplementedException();
		}
	}

	public class ExamItemToIconConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
            // The checks run in this order and the first match wins, so an object that passes more
            // than one check gets the earlier icon.
            if (value is Exam2) { return (Material.Icons.MaterialIconKind)2302; }
            else if (value is Exam) { return (Material.Icons.MaterialIconKind)3119; }
            else if (value is Exam3) { return (Material.Icons.MaterialIconKind)3215; }
            else if (value is QuestionBlock) { return (Material.Icons.MaterialIconKind)3188; }
			else
			{
				// These per-kind icons repeat ItemKindToIconConverter, so a change to one must be
				// copied to the other to keep them in step; an unlisted kind, a non-question
				// object or null gets the fallback icon.
				Question2 question = value as Question2;
				if (question != null)
				{
					switch (question.Type)
					{
						case QuestionKind.Heading:
							return (Material.Icons.MaterialIconKind)5562;
						case QuestionKind.Paragraph2:
							return (Material.Icons.MaterialIconKind)1685;
						case QuestionKind.Table2:
							return (Material.Icons.MaterialIconKind)6654;
						case QuestionKind.Image2:
							return (Material.Icons.MaterialIconKind)2231;
						case QuestionKind.Note:
							return (Material.Icons.MaterialIconKind)7059;
						case QuestionKind.Footer:
							return (Material.Icons.MaterialIconKind)2293;
					}
				}
				return (Material.Icons.MaterialIconKind)1390;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
