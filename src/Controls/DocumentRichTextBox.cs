/*
 * A RichTextBox subclass with its own bindable Document dependency property. Each change runs the
 * callback, which on the application dispatcher swaps the displayed FlowDocument to the new value,
 * or to an empty document when the new value is null.
 */
using ExamCreator.ServiceClasses;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
namespace ExamCreator.Controls
{
	
	public class DocumentRichTextBox : RichTextBox
	{
		public FlowDocument Document
		{
		    get => (FlowDocument)GetValue(DocumentProperty);
			set => SetValue(DocumentProperty, value);
		}

		public static readonly DependencyProperty DocumentProperty =
			DependencyProperty.Register("Document", typeof(FlowDocument), typeof(DocumentRichTextBox),
				new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnDocumentChanged)));

		public static void OnDocumentChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			try
			{
				// The cast to RichTextBox makes the assignments below set the base
				// RichTextBox.Document, not this class's Document property, so the callback does
				// not trigger itself again.
				RichTextBox RTB = (RichTextBox)o;
				if (e.NewValue == null)
				{
					Application.Current.Dispatcher.Invoke(new Action(() => { RTB.Document = new FlowDocument(); }));
				}
				else
				{
					Application.Current.Dispatcher.Invoke(new Action(() =>
					{
						RTB.Document = new FlowDocument();
						RTB.Document = (FlowDocument)e.NewValue;
					}));
				}
			}
			catch (Exception ex)
			{

				RichTextHelper.LogException(ex);
			}
		}
	}
}
