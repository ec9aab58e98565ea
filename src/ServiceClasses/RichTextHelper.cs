/*
 * Helpers for the exam editor's rich text, icons and clipboard. FlowDocument content is moved
 * between RTF, XAML, XamlPackage and a DocumentHolder by loading and saving through TextRange and
 * MemoryStream, often inside a temporary RichTextBox. Questions are copied by turning them into a
 * QuestionData transfer object that holds RTF strings and Base64 images, serialized as JSON into a
 * custom clipboard format. Pasting reverses that mapping, rebuilds FlowDocuments on the UI
 * dispatcher, registers images in ImageRegistry and links each question to a section of
 * AppState.Instance.SelectedExam.
 */
using ExamCreator.DataClass;
using ExamCreator.ServiceClasses;
using Material.Icons;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ExamCreator.ServiceClasses
{
	public class RichTextHelper
	{
		public static BitmapImage StockImage01;
		public static BitmapImage StockImage02;
		public static BitmapImage StockImage03;
		public static BitmapImage StockImage04;
		public static BitmapImage StockImage05;
		public static BitmapImage StockImage06;
		public static BitmapImage StockImage07;
		public static BitmapImage StockImage08;
		public static BitmapImage StockImage09;
		public static BitmapImage StockImage10;
		public static BitmapImage StockImage11;
		public static BitmapImage StockImage12;

		/// <summary>
		/// Icon kinds returned by GetIconKind, written as raw MaterialIconKind values.
		/// </summary>
		private const MaterialIconKind Exam2IconKind = (MaterialIconKind)2302;
		private const MaterialIconKind ExamIconKind = (MaterialIconKind)3175;
		private const MaterialIconKind Exam3IconKind = (MaterialIconKind)3215;
		private const MaterialIconKind QuestionBlockIconKind = (MaterialIconKind)3188;
		private const MaterialIconKind HeadingIconKind = (MaterialIconKind)5562;
		private const MaterialIconKind ParagraphIconKind = (MaterialIconKind)1685;
		private const MaterialIconKind TableIconKind = (MaterialIconKind)6654;
		private const MaterialIconKind ImageIconKind = (MaterialIconKind)2231;
		private const MaterialIconKind NoteIconKind = (MaterialIconKind)7059;
		private const MaterialIconKind FooterIconKind = (MaterialIconKind)2293;
		private const MaterialIconKind DefaultIconKind = (MaterialIconKind)1198;

		/// <summary>
		/// Returns own as a whole percentage of topic. A zero topic gives 0 instead of dividing by
		/// zero. Math.Round rounds halves to even, so topic 3 and own 2 give 66.67, which becomes
		/// 67, while topic 8 and own 1 give 12.5, which becomes 12.
		/// </summary>
		public static int ComputePercent(int topic, int own)
		{
			if (topic == 0) return 0;
			return (int)Math.Round((100f * own / topic), 0);
		}

		/// <summary>
		/// The image is decoded with System.Drawing and re-encoded as PNG into memory. Disposing
		/// the Bitmap then releases the file, which Image.FromFile keeps open. OnLoad caching makes
		/// EndInit read the whole stream, so the image stays valid after the MemoryStream is
		/// disposed. Freezing lets other threads use it.
		/// </summary>
		public static BitmapImage LoadBitmapFromFile(string imagePath)
		{
			BitmapImage result = new BitmapImage();
			using (var ms = new MemoryStream())
			{
				using (var bmp = (System.Drawing.Bitmap)System.Drawing.Image.FromFile(imagePath))
				{
					bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
					ms.Position = 0;
					result.BeginInit();
					result.CacheOption = BitmapCacheOption.OnLoad;
					result.UriSource = null;
					result.StreamSource = ms;
					result.EndInit();
					if (result.CanFreeze)
					{
						result.Freeze();
					}
				}
			}
			return result;
		}

		/// <summary>
		/// The content is loaded into a temporary RichTextBox in the given format, which defaults
		/// to XamlPackage, and copied into a new DocumentHolder. The box's document is then
		/// replaced with an empty one before the box is dropped.
		/// </summary>
		public static DocumentHolder ParseRichText(string imagePath, string dataFormats = null)
		{
			if (dataFormats == null)
				dataFormats = DataFormats.XamlPackage;
			RichTextBox rtbObject = new RichTextBox();
			FlowDocumentHelper.LoadIntoRichTextBox(rtbObject, imagePath, dataFormats);
			DocumentHolder rtfDocument = new DocumentHolder();
			rtfDocument.CopyDocument(rtbObject.Document);
			rtbObject.Document = new FlowDocument();
			rtbObject = null;
			return rtfDocument;
		}

		/// <summary>
		/// A null or empty input returns an empty string. Otherwise the text is written to a stream
		/// with StreamWriter's default UTF-8 encoding, loaded as RTF into a scratch document, and
		/// saved back out as plain XAML, without embedded images.
		/// </summary>
		public static string ConvertRtfToXaml(string rtfContent)
		{
			RichTextBox rtbObject = new RichTextBox();
			if (string.IsNullOrEmpty(rtfContent))
				return "";

			TextRange tr = new TextRange(rtbObject.Document.ContentStart, rtbObject.Document.ContentEnd);
			using (MemoryStream ms = new MemoryStream())
			{
				using (StreamWriter writer = new StreamWriter(ms))
				{
					writer.Write(rtfContent);
					writer.Flush();
					ms.Seek(0, SeekOrigin.Begin);
					tr.Load(ms, DataFormats.Rtf);
				}
			}

			// Dokument in XAML umwandeln
			string xamlText = "";
			using (MemoryStream ms = new MemoryStream())
			{

				// A new range is taken so that the save covers the whole document after the load.
				tr = new TextRange(rtbObject.Document.ContentStart, rtbObject.Document.ContentEnd);

				tr.Save(ms, DataFormats.Xaml);
				ms.Seek(0, SeekOrigin.Begin);

				using (StreamReader sr = new StreamReader(ms))
				{
					xamlText = sr.ReadToEnd();
				}
			}
			rtbObject.Document = new FlowDocument();
			rtbObject = null;
			return xamlText;
		}

		/// <summary>
		/// Copies the whole source through a XamlPackage stream, which keeps images. Loading into
		/// an empty range at the destination's end appends the content and leaves any existing
		/// content in place. The source is not changed.
		/// </summary>
		public static void CopyDocumentContent(FlowDocument loadDocument, FlowDocument destinationDocument)
		{
			TextRange tr = new TextRange(loadDocument.ContentStart, loadDocument.ContentEnd);
			using (MemoryStream ms = new MemoryStream())
			{
				tr.Save(ms, DataFormats.XamlPackage);
				ms.Seek(0, SeekOrigin.Begin);
				TextRange destRTF = new TextRange(destinationDocument.ContentEnd, destinationDocument.ContentEnd);
				destRTF.Load(ms, DataFormats.XamlPackage);
			}
		}


		/// <summary>
		/// Checks the document's plain text with an ordinal, case-sensitive search. A null document
		/// or null search string throws inside the try, so the method returns false.
		/// </summary>
		public static bool ContainsText(FlowDocument doc, string sString)
		{
			try
			{
				TextRange tr = new TextRange(doc.ContentStart, doc.ContentEnd);
				string rtText = tr.Text;
				if (rtText.Contains(sString))
					return true;
			}
			catch (Exception ex)
			{
				LogException(ex);
			}
			return false;
		}

		/// <summary>
		/// The type checks run in this order and the first match wins. A Question2 whose Type is
		/// not listed, any other object, and null all get DefaultIconKind.
		/// </summary>
		internal static MaterialIconKind GetIconKind(object o)
		{
			if (o is Exam2)
				return Exam2IconKind;
			if (o is Exam)
				return ExamIconKind;
			if (o is Exam3)
				return Exam3IconKind;
			if (o is QuestionBlock)
				return QuestionBlockIconKind;
			if (o is Question2)
			{
				switch (((Question2)o).Type)
				{
					case QuestionKind.Heading:
						return HeadingIconKind;
					case QuestionKind.Paragraph2:
						return ParagraphIconKind;
					case QuestionKind.Table2:
						return TableIconKind;
					case QuestionKind.Image2:
						return ImageIconKind;
					case QuestionKind.Note:
						return NoteIconKind;
					case QuestionKind.Footer:
						return FooterIconKind;
				}
			}
			return DefaultIconKind;
		}

		/// <summary>
		/// Maps a question to the transfer object that PasteItemsFromClipboard reads back.
		/// Difficulty carries the QuestionKind as an int, Explanation carries the question document
		/// as RTF, and Hint carries the explanation document as RTF. The topic is the section name,
		/// or empty when there is no section.
		/// </summary>
		public static QuestionData ToItemDto(Question2 question)
		{
			QuestionData qZw = new QuestionData
			{
				Prompt = question.Name,
				Topic = question.SectionLink?.Name ?? "",
				Comments = question.RightAnswers,
				Difficulty = (int)question.Type,
				Explanation = FlowDocumentHelper.FlowDocumentToRtf(question.QuestionDocument),
				Hint = FlowDocumentHelper.FlowDocumentToRtf(question.ExplanationDocument)
			};
			foreach (AnswerOption zw in question.Answers)
			{
				// Paragraph and heading answers are kept as RTF documents and table answers as
				// plain text. Answers of any other kind are left out.
				if (question.Type == QuestionKind.Paragraph2 || question.Type == QuestionKind.Heading)
				{
					qZw.Choices.Add(new QuestionData.AnswerChoice
					{
						Symbol = zw.Symbol,
						Answer = FlowDocumentHelper.FlowDocumentToRtf(zw.Document)
					});
				}
				else if (question.Type == QuestionKind.Table2)
				{
					qZw.Choices.Add(new QuestionData.AnswerChoice
					{
						Symbol = zw.Symbol,
						Answer = zw.Answer
					});
				}
			}
			if (Guid.Empty != question.ImageId)
			{
				qZw.Reference = ImageUtility.ToBase64Png(ImageRegistry.GetImage(question.ImageId));
			}
			// Dependency images travel as Base64 PNG thumbnails in Tags. Ids that ImageRegistry
			// cannot find are skipped.
			foreach (Guid imageId in question.Dependencies.Images)
			{
				ImageItem imageItem = ImageRegistry.FindImage(imageId);
				if (imageItem != null)
					qZw.Tags.Add(ImageUtility.ToBase64Png(imageItem.Thumbnail));
			}
			return qZw;
		}

		///<summary>
		///Creates a transfer object from the question and saves it into the clipboard
		///</summary>
		public static void CopyItemToClipboard(Question2 question, bool markingAction = false)
		{
			// Even a single item is stored as a list, because paste always deserializes a List of
			// QuestionData. Pasting ignores Id and ParentId.
			List<QuestionData> clipboardObject = new List<QuestionData>();
			QuestionData data = ToItemDto(question);
			data.IsFlagged = markingAction;
			data.ParentId = question.ExamId;
			data.Id = question.Id;
			clipboardObject.Add(data);
			Clipboard.Clear();
			// The format name must match the one used in PasteItemsFromClipboard, or pasted data
			// is not found.
			Clipboard.SetData(TextUtilities.DecryptText("ueCUCufdQTSe3NyOZiB7HrTqqVHRsEqHWm+vTzvCj8M="), JsonConvert.SerializeObject(clipboardObject));
		}

		///<summary>
		///Creates new questions below the given block from the questions stored in the clipboard
		///</summary>
		public static List<Question2> PasteItemsFromClipboard(QuestionBlock parent)
		{
			try
			{
				List<Question2> qZw = new List<Question2>();

				object sZwData = Clipboard.GetData(TextUtilities.DecryptText("ueCUCufdQTSe3NyOZiB7HrTqqVHRsEqHWm+vTzvCj8M="));
				if (sZwData == null)
					return null;
				Mouse.SetCursor(Cursors.Wait);
				List<QuestionData> questionsDataList = JsonConvert.DeserializeObject<List<QuestionData>>(sZwData.ToString());
				foreach (QuestionData questionsData in questionsDataList)
				{
					Question2 newData = new Question2(true)
					{
						Id = Guid.NewGuid(),
						Name = questionsData.Prompt,
						Prompt = questionsData.Explanation,
						Explanation = questionsData.Hint,
						Type = (QuestionKind)questionsData.Difficulty,
						RightAnswers = questionsData.Comments,
						Parent = parent
					};
					// FlowDocuments belong to the thread that creates them, so they are built on
					// the UI dispatcher.
					Application.Current.Dispatcher.Invoke(() =>
					{
						newData.QuestionDocument = FlowDocumentHelper.RtfToFlowDocument(questionsData.Explanation);
						newData.ExplanationDocument = FlowDocumentHelper.RtfToFlowDocument(questionsData.Hint);
					});
					foreach (QuestionData.AnswerChoice saveBlank in questionsData.Choices)
					{
						AnswerOption saveBlankTextViewer = new AnswerOption();

						if (newData.Type == QuestionKind.Paragraph2
							|| newData.Type == QuestionKind.Heading)
						{
							saveBlankTextViewer.Symbol = saveBlank.Symbol;
							Application.Current.Dispatcher.Invoke(() =>
							{
								saveBlankTextViewer.Document = FlowDocumentHelper.RtfToFlowDocument(saveBlank.Answer);
							});
						}
						else if (newData.Type == QuestionKind.Table2)
						{
							saveBlankTextViewer.Answer = saveBlank.Answer;
						}
						newData.Answers.Add(saveBlankTextViewer);
					}
					foreach (string tag in questionsData.Tags)
					{
						// A tag that registers to Guid.Empty is not added as a dependency.
						Guid imageId = ImageRegistry.Register(tag, Guid.Empty);
						if (Guid.Empty != imageId)
							newData.Dependencies.Images.Add(imageId);
					}
					if (!string.IsNullOrEmpty(questionsData.Reference))
					{
						Guid referenceId = ImageRegistry.Register(ImageUtility.FromBase64Image(questionsData.Reference));
						newData.ImageId = referenceId;
					}
					// The section is matched by exact name. If there is no match, a new section
					// with Counter 0 is added to the selected exam, so pasting questions whose
					// topics are missing adds sections.
					newData.SectionLink = Enumerable.FirstOrDefault(AppState.Instance.SelectedExam.Sections, (Section2 x) => x.Name == questionsData.Topic);
					if (newData.SectionLink == null)
					{
						Section2 section = new Section2
						{
							Id = Guid.NewGuid(),
							Name = questionsData.Topic,
							Counter = 0
						};
						AppState.Instance.SelectedExam.Sections.Add(section);
						newData.SectionLink = section;
					}
					qZw.Add(newData);
				}
				// Only the first item's flag is checked. When it is set, the clipboard is cleared
				// so the data can be pasted only once.
				if (questionsDataList.Count > 0 && questionsDataList[0].IsFlagged)
					Clipboard.Clear();
				Mouse.SetCursor(Cursors.Arrow);
				return qZw;
			}
			catch (Exception ex)
			{
				Mouse.SetCursor(Cursors.Arrow);
				LogException(ex);
				MessageBox.Show(ex.Message, Properties.Resources.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
			}
			return null;
		}

		/// <summary>
		/// Walks up the visual tree until it finds a TreeViewItem. It returns null if none is found
		/// or if source is null. VisualTreeHelper.GetParent throws for objects that are not Visual
		/// or Visual3D, such as text elements.
		/// </summary>
		public static TreeViewItem FindTreeItem(DependencyObject source)
		{
			while (source != null && !(source is TreeViewItem))
				source = VisualTreeHelper.GetParent(source);
			return source as TreeViewItem;
		}

		internal static void LogException(Exception ex)
		{
		}
	}
}
