// Stand-in for the WPF icon control package (Material.Icons.WPF), which no registry serves here;
// draws the geometry from the served Material.Icons package (MaterialIconDataProvider.GetData).
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Material.Icons.WPF
{
    public class MaterialIcon : Control
    {
        // Material Design icon paths are drawn on a 24x24 canvas.
        private const double CanvasSize = 24;

        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            nameof(Kind), typeof(MaterialIconKind), typeof(MaterialIcon),
            new FrameworkPropertyMetadata(default(MaterialIconKind),
                FrameworkPropertyMetadataOptions.AffectsRender,
                (d, e) => ((MaterialIcon)d)._geometry = null));

        static MaterialIcon()
        {
            // Repaint when the (inherited) Foreground changes.
            ForegroundProperty.OverrideMetadata(typeof(MaterialIcon),
                new FrameworkPropertyMetadata(FrameworkPropertyMetadataOptions.AffectsRender));
        }

        private Geometry _geometry;

        public MaterialIconKind Kind
        {
            get => (MaterialIconKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }

        // Like a uniform Viewbox: 24x24 when unconstrained, else scaled to fit.
        protected override Size MeasureOverride(Size constraint)
        {
            double scale = Math.Min(constraint.Width, constraint.Height) / CanvasSize;
            if (double.IsInfinity(scale)) scale = 1;
            return new Size(CanvasSize * scale, CanvasSize * scale);
        }

        protected override void OnRender(DrawingContext dc)
        {
            if (_geometry == null)
            {
                string data = MaterialIconDataProvider.GetData(Kind);
                if (string.IsNullOrEmpty(data)) return;
                _geometry = Geometry.Parse(data);
                _geometry.Freeze();
            }
            double scale = Math.Min(RenderSize.Width, RenderSize.Height) / CanvasSize;
            if (scale <= 0) return;
            dc.PushTransform(new TranslateTransform(
                (RenderSize.Width - CanvasSize * scale) / 2, (RenderSize.Height - CanvasSize * scale) / 2));
            dc.PushTransform(new ScaleTransform(scale, scale));
            dc.DrawGeometry(Foreground, null, _geometry);
            dc.Pop();
            dc.Pop();
        }
    }
}
