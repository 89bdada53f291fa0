// Stand-in for SignaturePad.Forms (not served here), a device's touch signature pad. The view
// keeps its strokes (each a list of points, added by whatever presents the page) and renders them
// in the stroke colour on the fill colour, encoded as PNG or JPEG with SkiaSharp.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    public enum SignatureImageFormat
    {
        Png,
        Jpeg
    }

    public class SignaturePadView : View
    {
        const float StrokeWidth = 2;

        public string CaptionText { get; set; }
        public double CaptionFontSize { get; set; }
        public string ClearText { get; set; }
        public IEnumerable<IEnumerable<Point>> Strokes { get; set; } = new List<IEnumerable<Point>>();

        /// <summary>
        /// Null for an empty pad. Cropping keeps only the strokes' bounds; otherwise the image has
        /// the pad's requested size.
        /// </summary>
        public Task<Stream> GetImageStreamAsync(SignatureImageFormat format, Color strokeColor, Color fillColor, bool shouldCrop = true, bool keepAspectRatio = true)
        {
            List<Point> points = Strokes.SelectMany(s => s).ToList();
            if (points.Count == 0)
                return Task.FromResult<Stream>(null);
            SKRect bounds = shouldCrop
                ? new SKRect((float)points.Min(p => p.X), (float)points.Min(p => p.Y), (float)points.Max(p => p.X), (float)points.Max(p => p.Y))
                : new SKRect(0, 0, (float)WidthRequest, (float)HeightRequest);
            bounds.Inflate(StrokeWidth, StrokeWidth);
            using var surface = SKSurface.Create(new SKImageInfo((int)bounds.Width + 1, (int)bounds.Height + 1));
            surface.Canvas.Clear(ToSkia(fillColor));
            surface.Canvas.Translate(-bounds.Left, -bounds.Top);
            using var paint = new SKPaint { Color = ToSkia(strokeColor), StrokeWidth = StrokeWidth, IsStroke = true, IsAntialias = true };
            foreach (IEnumerable<Point> stroke in Strokes)
            {
                using var path = new SKPath();
                path.AddPoly(stroke.Select(p => new SKPoint((float)p.X, (float)p.Y)).ToArray(), false);
                surface.Canvas.DrawPath(path, paint);
            }
            using SKImage image = surface.Snapshot();
            SKData data = image.Encode(format == SignatureImageFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, 100);
            return Task.FromResult<Stream>(new MemoryStream(data.ToArray()));
        }

        static SKColor ToSkia(Color color)
        {
            return new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
        }
    }
}
