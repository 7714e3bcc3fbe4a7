// Stand-in for SignaturePad.Forms' SignaturePadView (package Xamarin.Controls.SignaturePad.Forms, not served).
// There is no touch screen here: the device stand-in hands the pad each stroke the finger draws
// (AddStroke); the pad keeps the strokes and draws them into a PNG or JPEG with SkiaSharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    public class SignaturePadView : Grid
    {
        private readonly List<Point[]> strokes = new List<Point[]>();

        public SignaturePadView()
        {
            ClearLabel = new Label { HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start };
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => Clear();
            ClearLabel.GestureRecognizers.Add(tap);
            Children.Add(ClearLabel);
        }

        public event EventHandler StrokeCompleted;

        public Label ClearLabel { get; }

        public string ClearText
        {
            get => ClearLabel.Text;
            set => ClearLabel.Text = value;
        }

        public Color ClearTextColor
        {
            get => ClearLabel.TextColor;
            set => ClearLabel.TextColor = value;
        }

        /// <summary>
        /// Caption, prompt and signature-line settings are only stored here and never shown or
        /// drawn, unlike the real pad, where they are bindable properties shown on the pad.
        /// </summary>
        public string CaptionText { get; set; }

        public string PromptText { get; set; }

        public Color SignatureLineColor { get; set; }

        public double SignatureLineWidth { get; set; }

        public Color StrokeColor { get; set; } = Color.Black;

        public float StrokeWidth { get; set; } = 2;

        /// <summary>The strokes drawn so far, each a list of points in the pad's units.</summary>
        public IEnumerable<IEnumerable<Point>> Strokes => strokes.Select(s => (IEnumerable<Point>)s).ToList();

        private bool IsBlank => strokes.Count == 0;

        /// <summary>A finger drew this stroke on the pad.</summary>
        public void AddStroke(IEnumerable<Point> points)
        {
            var stroke = points.ToArray();
            if (stroke.Length == 0)
                return;
            strokes.Add(stroke);
            StrokeCompleted?.Invoke(this, EventArgs.Empty);
        }

        public void Clear()
        {
            // Only the strokes are dropped; the real pad also raises a Cleared event, which this
            // stub does not have.
            strokes.Clear();
        }

        /// <summary>The strokes as an image; null when nothing is drawn.</summary>
        public Task<Stream> GetImageStreamAsync(SignatureImageFormat format, ImageConstructionSettings settings)
        {
            if (IsBlank)
                return Task.FromResult<Stream>(null);

            var points = strokes.SelectMany(s => s).ToList();
            float margin = (settings.Padding ?? 0) + StrokeWidth / 2;
            float left = (float)points.Min(p => p.X) - margin;
            float top = (float)points.Min(p => p.Y) - margin;
            float width = (float)points.Max(p => p.X) + margin - left;
            float height = (float)points.Max(p => p.Y) + margin - top;

            float scaleX = 1, scaleY = 1;
            if (settings.DesiredSizeOrScale is SizeOrScale desired)
            {
                if (desired.Type == SizeOrScaleType.Scale)
                {
                    scaleX = desired.Width;
                    scaleY = desired.Height;
                }
                else
                {
                    scaleX = scaleY = Math.Min(desired.Width / width, desired.Height / height);
                }
            }

            var info = new SKImageInfo(Math.Max(1, (int)Math.Round(width * scaleX)), Math.Max(1, (int)Math.Round(height * scaleY)));
            using (var surface = SKSurface.Create(info))
            using (var paint = new SKPaint
            {
                Color = ToSkia(StrokeColor),
                StrokeWidth = StrokeWidth,
                Style = SKPaintStyle.Stroke,
                StrokeCap = SKStrokeCap.Round,
                StrokeJoin = SKStrokeJoin.Round,
                IsAntialias = true
            })
            {
                var canvas = surface.Canvas;
                canvas.Clear(BackgroundColor.IsDefault ? SKColors.Transparent : ToSkia(BackgroundColor));
                canvas.Scale(scaleX, scaleY);
                canvas.Translate(-left, -top);
                foreach (var stroke in strokes)
                {
                    if (stroke.Length == 1)
                    {
                        canvas.DrawPoint((float)stroke[0].X, (float)stroke[0].Y, paint);
                        continue;
                    }
                    using (var path = new SKPath())
                    {
                        path.MoveTo((float)stroke[0].X, (float)stroke[0].Y);
                        foreach (var p in stroke.Skip(1))
                            path.LineTo((float)p.X, (float)p.Y);
                        canvas.DrawPath(path, paint);
                    }
                }
                using (var image = surface.Snapshot())
                using (var data = image.Encode(format == SignatureImageFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, 100))
                {
                    return Task.FromResult<Stream>(new MemoryStream(data.ToArray()));
                }
            }
        }

        private static SKColor ToSkia(Color color)
        {
            return new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
        }
    }
}
