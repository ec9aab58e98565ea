/*
 * A rectangle control whose role chooses its fill and stroke colours and whose selection state
 * chooses its stroke thickness. Both are applied to the rectFill element found in the areaPart
 * template. moved(), resized() and the delete button raise Moved, Resized and Deleted for the
 * hosting canvas.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
namespace ExamCreator.Controls
{
	public partial class ResizableArea : UserControl
	{
		public ResizableArea.AreaRole Role
		{
			get;
			set;
		}
		public event EventHandler Resized;
		public event EventHandler Moved;
		public event EventHandler Deleted;
		internal void moved()
		{
			if (this.Moved != null)
			{
				this.Moved(this, null);
			}
		}
		/// <summary>
		/// A plain property with no change notification, so a new image shows only after
		/// RefreshAppearance.
		/// </summary>
		public BitmapSource BackgroundImage { get; set; } = null;

		/// <summary>
		/// Backing field for State. Writing it directly skips the stroke update.
		/// </summary>
		public SelectionState StateValue = SelectionState.None;

		public ResizableArea()
		{
			InitializeComponent();
			// Object initializers run after this constructor, so a Role set there overrides this
			// default.
			Role = AreaRole.CorrectAnswer;
		}
	
		public void resized()
		{
			if (this.Resized != null)
			{
				this.Resized(this, null);
			}
		}
		/// <summary>
		/// Template parts can be found only after the template is applied, so the first appearance
		/// update waits for Loaded.
		/// </summary>
		private void control_Loaded(object sender, RoutedEventArgs e)
		{
			RefreshAppearance();
		}
		/// <summary>
		/// When rectFill is not found, only the image is updated. Stroke thickness is reset to 1
		/// without consulting State. Fills use alpha 50 of 255 and strokes are opaque, and
		/// CorrectAnswer and Target share one colour.
		/// </summary>
		public void RefreshAppearance()
		{
			if (BackgroundImage != null)
			{
				Image ImBody = areaPart.Template.FindName("TemplateBackgroundImage", areaPart) as Image;
				if (ImBody != null)
				{
					ImBody.Source = BackgroundImage;
				}
			}
			Rectangle rectFill = areaPart.Template.FindName("rectFill", areaPart) as Rectangle;
			if (rectFill == null)
			{
				return;
			}
			rectFill.StrokeThickness = 1.0;
			switch (Role)
			{
			case AreaRole.CorrectAnswer:
			case AreaRole.Target:
				rectFill.Fill = new SolidColorBrush(Color.FromArgb(50, 27, 214, 0));
				rectFill.Stroke = new SolidColorBrush(Color.FromArgb(byte.MaxValue, 27, 214, 0));
				break;
			case AreaRole.WrongAnswer:
				rectFill.Fill = new SolidColorBrush(Color.FromArgb(50, 244, 66, 66));
				rectFill.Stroke = new SolidColorBrush(Color.FromArgb(byte.MaxValue, 244, 66, 66));
				break;
			case AreaRole.Source:
				rectFill.Fill = new SolidColorBrush(Color.FromArgb(50, 66, 134, 244));
				rectFill.Stroke = new SolidColorBrush(Color.FromArgb(byte.MaxValue, 66, 134, 244));
				break;
			}
		}
		/// <summary>
		/// Stores the value, then sets thickness to 1, 2 or 4. If the template is not yet applied,
		/// the value is stored but nothing is drawn differently.
		/// </summary>
		public SelectionState State
		{
			get
			{
				return StateValue;
			}
			set
			{
				StateValue = value;
				Rectangle rectFill = areaPart.Template.FindName("rectFill", areaPart) as Rectangle;
				if (rectFill == null)
				{
					return;
				}
				switch (StateValue)
				{
				case SelectionState.None:
					rectFill.StrokeDashOffset = 2.0;
					rectFill.StrokeThickness = 1.0;
					break;
				case SelectionState.Selected:
					rectFill.StrokeThickness = 2.0;
					break;
				case SelectionState.HeadSelected:
					rectFill.StrokeThickness = 4.0;
					break;
				}
			}
		}
		private void deleteButton_Click(object sender, RoutedEventArgs e)
		{
			if (this.Deleted != null)
			{
				this.Deleted(this, null);
			}
		}
		public enum SelectionState
		{
			None = 0,
			Selected = 1,
			HeadSelected = 2
		}
		public enum AreaRole
		{
			CorrectAnswer = 0,
			WrongAnswer = 1,
			Source = 2,
			Target = 3
		}
	}
}
