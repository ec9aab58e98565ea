/*
 * Lets the user place one source rectangle and any number of target rectangles on the surface
 * canvas over an image. AddSourceArea builds the source and its targets from stored Bounds, and
 * addTargetButton adds more targets beside the source. Each target shows the image region under an
 * area, cropped by UpdateCroppedImage, and is joined to the source by a Line bound to both areas'
 * positions and sizes. Moving or resizing any area clamps it at the top-left edge, copies its size
 * to every other area and raises Changed. Deleting a target removes it and its line; deleting the
 * source only raises Deleted.
 */
using ExamCreator.Converters;
using ExamCreator.DataClass;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
namespace ExamCreator.Controls
{
	public partial class MappingCanvas : UserControl
	{
		/// <summary>
		/// Set by AddSourceArea. addTargetButton_Click, AddTargetArea and ArrangeAreas read it
		/// without a null check, so AddSourceArea must run before any of them.
		/// </summary>
		public ResizableArea SourceArea
		{
			get;
			set;
		}
		public List<ResizableArea> TargetAreas
		{
			get;
			set;
		}
		/// <summary>
		/// Read only by addTargetButton_Click when cropping a new target. AddSourceArea takes its
		/// image as a parameter and does not set this.
		/// </summary>
		public BitmapImage SourceImage
		{
			get;
			set;
		}
		public event EventHandler Deleted;
		public event EventHandler Changed;
		public MappingCanvas()
		{
			InitializeComponent();
			TargetAreas = new List<ResizableArea>();
		}
		private void control_Loaded(object sender, RoutedEventArgs e)
		{
		}
		public void AddSourceArea(Bounds source, List<Bounds> targets, BitmapImage currentimage)
		{
			ResizableArea element = new ResizableArea
			{
				Role = ResizableArea.AreaRole.Source,
				Width = source.Width,
				Height = source.Height
			};
			// Assigned before the target loop because AddTargetArea draws each line from
			// SourceArea.
			SourceArea = element;
			SourceArea.Deleted += SourceArea_Deleted;
			element.ToolTip = "Source Object";
			element.Resized += Area_Resized;
			element.Moved += Area_Resized;
			element.DataContext = element;
			// Inserting at index 0 keeps areas beneath children already on the surface and beneath
			// lines appended later, since later children draw on top.
			surface.Children.Insert(0, element);
			Canvas.SetLeft(element, source.X);
			Canvas.SetTop(element, source.Y);
			foreach (Bounds answer in targets)
			{
				AddTargetArea(answer, element, currentimage);
			}
			// These bindings move addTargetButton with the source area's Canvas.Left and
			// Canvas.Top.
			addTargetButton.SetBinding(Canvas.LeftProperty, new Binding
			{
				Source = element,
				Path = new PropertyPath("(Canvas.Left)")
			});
			addTargetButton.SetBinding(Canvas.TopProperty, new Binding
			{
				Source = element,
				Path = new PropertyPath("(Canvas.Top)")
			});
		}
		/// <summary>
		/// AddTargetLine tags each line with its target, so the line is found by Tag. If several
		/// lines match, only the last one is removed. A null argument returns at once, and an area
		/// not in the list is a no-op for List.Remove.
		/// </summary>
		public void RemoveTargetArea(ResizableArea Ga)
		{
			if (Ga == null)
			{
				return;
			}
			Line line = null;
			foreach (UIElement child in surface.Children)
			{
				if (child is Line && (child as Line).Tag == Ga)
				{
					line = (child as Line);
				}
			}
			if (line != null)
			{
				surface.Children.Remove(line);
			}
			TargetAreas.Remove(Ga);
			surface.Children.Remove(Ga);
		}
		private void TargetArea_Deleted(object sender, EventArgs e)
		{
			RemoveTargetArea(sender as ResizableArea);
			if (this.Changed != null)
			{
				this.Changed(this, null);
			}
		}
		private void SourceArea_Deleted(object sender, EventArgs e)
		{
			if (this.Deleted != null)
			{
				this.Deleted(this, null);
			}
		}
		/// <summary>
		/// Each endpoint is a MultiBinding that passes an area's Canvas.Left with its ActualWidth,
		/// or its Canvas.Top with its ActualHeight, through CenterPointConverter. The line
		/// therefore follows both areas as they move or resize, with no manual update.
		/// </summary>
		private void AddTargetLine(ResizableArea Left, ResizableArea Right)
		{
			Line line = new Line();
			line.Stroke = new SolidColorBrush(Color.FromRgb(3, 169, 244));
			line.StrokeThickness = 1.0;
			// Tag links the line to its target so RemoveTargetArea can find it.
			line.Tag = Right;
			// Hit testing is off so clicks pass through the line to the areas beneath.
			line.IsHitTestVisible = false;
			DropShadowEffect effect = new DropShadowEffect();
			effect.Color = Color.FromRgb(1, 87, 155);
			effect.Direction = -90.0;
			effect.ShadowDepth = 0.0;
			effect.BlurRadius = 3.0;
			line.Effect = effect;
			MultiBinding x1Binding = new MultiBinding
			{
				Converter = new CenterPointConverter()
			};
			x1Binding.Bindings.Add(new Binding
			{
				Source = Left,
				Path = new PropertyPath("(Canvas.Left)")
			});
			x1Binding.Bindings.Add(new Binding
			{
				Source = Left,
				Path = new PropertyPath("ActualWidth")
			});
			MultiBinding y1Binding = new MultiBinding
			{
				Converter = new CenterPointConverter()
			};
			y1Binding.Bindings.Add(new Binding
			{
				Source = Left,
				Path = new PropertyPath("(Canvas.Top)")
			});
			y1Binding.Bindings.Add(new Binding
			{
				Source = Left,
				Path = new PropertyPath("ActualHeight")
			});
			MultiBinding x2Binding = new MultiBinding
			{
				Converter = new CenterPointConverter()
			};
			x2Binding.Bindings.Add(new Binding
			{
				Source = Right,
				Path = new PropertyPath("(Canvas.Left)")
			});
			x2Binding.Bindings.Add(new Binding
			{
				Source = Right,
				Path = new PropertyPath("ActualWidth")
			});
			MultiBinding y2Binding = new MultiBinding
			{
				Converter = new CenterPointConverter()
			};
			y2Binding.Bindings.Add(new Binding
			{
				Source = Right,
				Path = new PropertyPath("(Canvas.Top)")
			});
			y2Binding.Bindings.Add(new Binding
			{
				Source = Right,
				Path = new PropertyPath("ActualHeight")
			});
			line.SetBinding(Line.X1Property, x1Binding);
			line.SetBinding(Line.Y1Property, y1Binding);
			line.SetBinding(Line.X2Property, x2Binding);
			line.SetBinding(Line.Y2Property, y2Binding);
			surface.Children.Add(line);
		}

		/// <summary>
		/// Handles both Moved and Resized. A negative Left or Top is reset to 0, so an area dragged
		/// to Left -15 lands at 0.
		/// </summary>
		private void Area_Resized(object sender, EventArgs e)
		{
			ResizableArea Gsizer = sender as ResizableArea;
			if (Gsizer == null)
			{
				return;
			}
			if (0.0 > Canvas.GetLeft(Gsizer))
			{
				Canvas.SetLeft(Gsizer, 0.0);
			}
			if (0.0 > Canvas.GetTop(Gsizer))
			{
				Canvas.SetTop(Gsizer, 0.0);
			}
			// Every other ResizableArea on the surface, source or target, takes the sender's
			// actual size, so all areas stay the same size. Only a change to the source refreshes
			// the others' appearance.
			foreach (object item in surface.Children)
			{
				if (!(item == Gsizer) && item is ResizableArea)
				{
					ResizableArea GC = item as ResizableArea;
					GC.Width = Gsizer.ActualWidth;
					GC.Height = Gsizer.ActualHeight;
					GC.UpdateLayout();
					if (Gsizer.Role == ResizableArea.AreaRole.Source)
					{
						GC.RefreshAppearance();
					}
				}
			}
			if (this.Changed != null)
			{
				this.Changed(this, null);
			}
		}

		/// <summary>
		/// The new target copies the source's actual size and sits 20 units to its right at the
		/// same top. For example, a source at Left 30 that is 50 wide gives a target at Left 100.
		/// </summary>
		private void addTargetButton_Click(object sender, RoutedEventArgs e)
		{
			ResizableArea area = new ResizableArea
			{
				Role = ResizableArea.AreaRole.Target,
				Width = SourceArea.ActualWidth,
				Height = SourceArea.ActualHeight
			};
			area.ToolTip = "Target Place";
			TargetAreas.Add(area);
			area.Deleted += TargetArea_Deleted;
			area.Resized += Area_Resized;
			area.Moved += Area_Resized;
			area.DataContext = area;
			surface.Children.Insert(0, area);
			Canvas.SetLeft(area, Canvas.GetLeft(SourceArea) + SourceArea.ActualWidth + 20.0);
			Canvas.SetTop(area, Canvas.GetTop(SourceArea));
			UpdateCroppedImage(SourceArea, area, SourceImage);
			AddTargetLine(SourceArea, area);
		}
		/// <summary>
		/// Crops from Left but always draws the line from SourceArea. Returns the new area.
		/// </summary>
		public ResizableArea AddTargetArea(Bounds rect, ResizableArea Left, BitmapImage currentimage)
		{
			ResizableArea answer = new ResizableArea
			{
				Role = ResizableArea.AreaRole.Target,
				Width = rect.Width,
				Height = rect.Height
			};
			TargetAreas.Add(answer);
			answer.ToolTip = "Target Place";
			answer.Resized += Area_Resized;
			answer.Moved += Area_Resized;
			answer.Deleted += TargetArea_Deleted;
			answer.DataContext = answer;
			surface.Children.Insert(0, answer);
			Canvas.SetLeft(answer, rect.X);
			Canvas.SetTop(answer, rect.Y);
			UpdateCroppedImage(Left, answer, currentimage);
			AddTargetLine(SourceArea, answer);
			return answer;
		}
		/// <summary>
		/// Converts the left area's canvas rectangle into image pixels by dividing by 96/Dpi. For
		/// example, at 192 dpi the scale is 0.5, so an area at (10,20) sized 50x40 becomes the
		/// pixel rectangle (20,40,100,80).
		/// </summary>
		public void UpdateCroppedImage(ResizableArea left, ResizableArea right, BitmapImage currentimage)
		{
			if (currentimage == null)
			{
				return;
			}
			double xscale = 96.0 / currentimage.DpiX;
			double yscale = 96.0 / currentimage.DpiY;
			Bounds area2larger = new Bounds(Canvas.GetLeft(left), Canvas.GetTop(left), left.Width, left.Height);
			Bounds area = new Bounds(area2larger.X, area2larger.Y, area2larger.Width, area2larger.Height);
			Int32Rect rcFrom = new Int32Rect((int)Math.Round((double)area.X / xscale), (int)Math.Round((double)area.Y / yscale), (int)Math.Round((double)area.Width / xscale), (int)Math.Round((double)area.Height / yscale));
			// Width and height are trimmed to the image's right and bottom edges first, then
			// negative X and Y are raised to 0.
			if ((double)currentimage.PixelWidth < (double)rcFrom.X + (double)rcFrom.Width)
			{
				rcFrom.Width = currentimage.PixelWidth - rcFrom.X;
			}
			if ((double)currentimage.PixelHeight < (double)rcFrom.Y + (double)rcFrom.Height)
			{
				rcFrom.Height = currentimage.PixelHeight - rcFrom.Y;
			}
			if (0 > rcFrom.X)
			{
				rcFrom.X = 0;
			}
			if (0 > rcFrom.Y)
			{
				rcFrom.Y = 0;
			}
			// A region with no positive width or height after clamping leaves the target's image
			// unchanged.
			if (0 >= rcFrom.Width || 0 >= rcFrom.Height)
			{
				return;
			}
			// BackgroundImage raises no notification, so the crop appears only when the target's
			// RefreshAppearance runs, at Loaded or after the source is resized.
			right.BackgroundImage = new CroppedBitmap(currentimage, rcFrom);
		}
		public void ClearLayout()
		{
		}
		/// <summary>
		/// Resets every area to 50x50: the source at (30,30) and the targets in a column at Left
		/// 100 with tops 30, 90, 150 and so on. Changed is not raised.
		/// </summary>
		public void ArrangeAreas()
		{
			SourceArea.Width = 50.0;
			SourceArea.Height = 50.0;
			Canvas.SetLeft(SourceArea, 30.0);
			Canvas.SetTop(SourceArea, 30.0);
			int i = 0;
			foreach (ResizableArea target in TargetAreas)
			{
				target.Width = 50.0;
				target.Height = 50.0;
				Canvas.SetLeft(target, 100.0);
				Canvas.SetTop(target, 30 + i++ * 60);
			}
		}
	}
}
