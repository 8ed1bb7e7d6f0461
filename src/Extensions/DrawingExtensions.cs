using System;
using System.IO;
using Eto.Drawing;
using Eto.Forms;

namespace RhinoCodeEditor.Extensions
{
    public static class DrawingExtensions
    {
        /// <summary>
        /// Computes the luminance for this color, usually the perceptive brightness of the color.
        /// </summary>
        public static double ComputeLuminance(this Color color)
        {
            // Linearises one sRGB channel from 0..255; for example 128 gives about 0.216.
            static double GetRGB(int value)
            {
                var rgb = value / 255.0;
                return rgb <= 0.03928 ? rgb / 12.92 : Math.Pow((rgb + 0.055) / 1.055, 2.4);
            }

            // Channel weights sum to 1, so the result lies from 0 for black to 1 for white.
            return 0.2126 * GetRGB(color.Rb) + 0.7152 * GetRGB(color.Gb) + 0.0722 * GetRGB(color.Bb);
        }

        /// <summary>
        /// Computes the contrast with the given color.
        /// </summary>
        public static double ComputeContrast(this Color color, Color other)
        {
            var L1 = color.ComputeLuminance();
            var L2 = other.ComputeLuminance();

            // The lighter luminance is always the numerator, so the ratio is at least 1 and never
            // depends on argument order; black on white gives 21.
            return (Math.Max(L1, L2) + 0.05) / (Math.Min(L1, L2) + 0.05);
        }

        /// <summary>
        /// Determines if this color has enough contrast with another color according to Web Content Accessibility Guidelines (WCAG).
        /// </summary>
        public static bool PassesWCAGContrast(this Color color, Color other, bool smallText = true, bool enhanced = true)
        {
            // With enhanced off, the thresholds drop to 4.5 for small text and 3.0 otherwise.
            var minContrastAA = enhanced ? 4.5 : 3.0;
            var minContrastAAA = enhanced ? 7.0 : 4.5;
            var actualContrast = color.ComputeContrast(other);

            // Small text is checked against the higher threshold and other text against the lower
            // one.
            return smallText ? actualContrast >= minContrastAAA : actualContrast >= minContrastAA;
        }

        /// <summary>
        /// Creates a new color with the given alpha transparency.
        /// </summary>
        public static Color WithAlpha(this Color color, float alpha) => new Color(color.R, color.G, color.B, alpha);

        /// <summary>
        /// Creates a new font with the intended size.
        /// </summary>
        public static Font WithSize(this Font font, float size) => new Font(font.FamilyName, size, font.FontStyle, font.FontDecoration);

        /// <summary>
        /// Creates a new font with the intended font style.
        /// </summary>
        public static Font WithStyle(this Font font, FontStyle style) => new Font(font.FamilyName, font.Size, style, font.FontDecoration);

        /// <summary>
        /// Computes the location that centers the given rectangle inside this rectangle.
        /// </summary>
        public static PointF AtCenter(this RectangleF rect, RectangleF centerRect)
            => new PointF(rect.X + (rect.Width - centerRect.Width) / 2f, rect.Y + (rect.Height - centerRect.Height) / 2f);

        /// <summary>
        /// Computes the location that centers the given size inside this rectangle.
        /// </summary>
        public static PointF AtCenter(this RectangleF rect, SizeF size)
            => new PointF(rect.X + (rect.Width - size.Width) / 2f, rect.Y + (rect.Height - size.Height) / 2f);

        /// <summary>
        /// Computes the location that places the given size at the left of this rectangle.
        /// </summary>
        public static PointF AtLeft(this RectangleF rect, SizeF size, VerticalAlignment vertical = VerticalAlignment.Center)
            => vertical switch
            {
                VerticalAlignment.Top => rect.TopLeft,
                VerticalAlignment.Bottom => new PointF(rect.X, rect.BottomLeft.Y - size.Height),
                _ => new PointF(rect.X, rect.Y + (rect.Height - size.Height) / 2f),
            };

        /// <summary>
        /// Computes the location that places the given size at the right of this rectangle.
        /// </summary>
        public static PointF AtRight(this RectangleF rect, SizeF size, VerticalAlignment vertical = VerticalAlignment.Center)
            => vertical switch
            {
                VerticalAlignment.Top => new PointF(rect.TopRight.X - size.Width, rect.TopRight.Y),
                VerticalAlignment.Bottom => new PointF(rect.TopRight.X - size.Width, rect.BottomRight.Y - size.Height),
                _ => new PointF(rect.TopRight.X - size.Width, rect.Y + (rect.Height - size.Height) / 2f),
            };

        /// <summary>
        /// Computes the location that centers the given rectangle inside this rectangle.
        /// </summary>
        public static Point AtCenter(this Rectangle rect, Rectangle centerRect)
            => new Point((int)(rect.X + (rect.Width - centerRect.Width) / 2f), (int)(rect.Y + (rect.Height - centerRect.Height) / 2f));

        /// <summary>
        /// Computes the location that centers the given size inside this rectangle.
        /// </summary>
        public static Point AtCenter(this Rectangle rect, Size size)
            => new Point((int)(rect.X + (rect.Width - size.Width) / 2f), (int)(rect.Y + (rect.Height - size.Height) / 2f));

        /// <summary>
        /// Computes the location that places the given size at the left of this rectangle.
        /// </summary>
        public static Point AtLeft(this Rectangle rect, Size size, VerticalAlignment vertical = VerticalAlignment.Center)
            => vertical switch
            {
                VerticalAlignment.Top => rect.TopLeft,
                VerticalAlignment.Bottom => new Point(rect.X, rect.BottomLeft.Y - size.Height),
                _ => new Point(rect.X, (int)(rect.Y + (rect.Height - size.Height) / 2f)),
            };

        /// <summary>
        /// Computes the location that places the given size at the right of this rectangle.
        /// </summary>
        public static Point AtRight(this Rectangle rect, Size size, VerticalAlignment vertical = VerticalAlignment.Center)
            => vertical switch
            {
                VerticalAlignment.Top => new Point(rect.TopRight.X - size.Width, rect.TopRight.Y),
                VerticalAlignment.Bottom => new Point(rect.TopRight.X - size.Width, rect.BottomRight.Y - size.Height),
                _ => new Point(rect.TopRight.X - size.Width, (int)(rect.Y + (rect.Height - size.Height) / 2f)),
            };

        /// <summary>
        /// Grows this rectangle by the given size.
        /// </summary>
        public static Rectangle Expand(this Rectangle rectangle, Size size)
            => new Rectangle(rectangle.X - size.Width, rectangle.Y - size.Height, rectangle.Width + size.Width, rectangle.Height + size.Height);

        /// <summary>
        /// Computes the vertical difference between this font and the provided font.
        /// </summary>
        public static float AlignTo(this Font font, Font other) => other.Baseline - font.Baseline;


        /// <summary>
        /// Adds transparency (alpha channel) to the icon if not already added.
        /// </summary>
        public static Icon DimIcon(this Icon icon)
        {
            // A null icon returns null instead of throwing, so callers can chain calls.
            if (icon is null)
                return null;

            // Every frame is rebuilt at its own scale so the icon keeps all its resolutions.
            var frames = new System.Collections.Generic.List<IconFrame>();
            foreach (var frame in icon.Frames)
            {
                var size = frame.PixelSize;
                var bmp = new Bitmap(size, PixelFormat.Format32bppRgba);

                using (var src = frame.Bitmap.Lock())
                using (var dest = bmp.Lock())
                {
                    for (int x = 0; x < size.Width; x++)
                    {
                        for (int y = 0; y < size.Height; y++)
                        {
                            var pixel = src.GetPixel(x, y);
                            // Alpha is divided by three with integer division, so 255 becomes 85
                            // and already transparent pixels stay transparent.
                            pixel.Ab /= 3;

                            dest.SetPixel(x, y, pixel);
                        }
                    }
                }

                frames.Add(new IconFrame(frame.Scale, bmp));
            }

            return new Icon(frames);
        }

        /// <summary>
        /// Fills the icon with the provided color.
        /// </summary>
        public static Icon FillIcon(this Icon icon, Color fill)
        {
            if (icon is null)
                return null;

            var frames = new System.Collections.Generic.List<IconFrame>();
            foreach (var frame in icon.Frames)
            {
                var size = frame.PixelSize;
                var bmp = new Bitmap(size, PixelFormat.Format32bppRgba);

                using (var src = frame.Bitmap.Lock())
                using (var dest = bmp.Lock())
                {
                    for (int x = 0; x < size.Width; x++)
                    {
                        for (int y = 0; y < size.Height; y++)
                        {
                            var pixel = src.GetPixel(x, y);

                            // The fill colour is blended under each source pixel, so the icon's
                            // own alpha decides how much fill shows through.
                            dest.SetPixel(x, y, Color.Blend(fill, pixel));
                        }
                    }
                }

                frames.Add(new IconFrame(frame.Scale, bmp));
            }

            return new Icon(frames);
        }

        /// <summary>
        /// Fits this icon into a larger size, positioning the original image in the center of the new rectangular area.
        /// </summary>
        public static Icon CenterIconToSize(this Icon icon, Size size)
        {
            if (icon is null)
                return null;

            // Returns the same icon when it is at least as large as the target in both dimensions;
            // a larger icon is never cropped.
            bool coversSize = icon.Width >= size.Width && icon.Height >= size.Height;
            if (coversSize)
                return icon;

            var frames = new System.Collections.Generic.List<IconFrame>();
            foreach (var frame in icon.Frames)
            {
                var pixelSize = frame.PixelSize;
                // The offset is half the logical size difference scaled to pixels; a 16x16 icon
                // centred in 24x24 at scale 2 gets 8 pixels on each side.
                var offset = new Padding(
                    (size.Width - icon.Width) * (int)frame.Scale / 2,
                    (size.Height - icon.Height) * (int)frame.Scale / 2);

                // The new bitmap adds the offset on both sides, and the area outside the copied
                // pixels keeps the new bitmap's initial content.
                var bmp = new Bitmap(
                    new Size(frame.PixelSize.Width + offset.Horizontal, frame.PixelSize.Height + offset.Vertical),
                    PixelFormat.Format32bppRgba);

                using (var src = frame.Bitmap.Lock())
                using (var dest = bmp.Lock())
                {
                    for (int x = 0; x < pixelSize.Width; x++)
                    {
                        for (int y = 0; y < pixelSize.Height; y++)
                        {
                            var pixel = src.GetPixel(x, y);

                            dest.SetPixel(x + offset.Left, y + offset.Top, pixel);
                        }
                    }
                }

                frames.Add(new IconFrame(frame.Scale, bmp));
            }

            return new Icon(frames);
        }

        /// <summary>
        /// Converts an Eto image for use inside a System.Drawing.Image.
        /// </summary>
        public static System.Drawing.Bitmap ToSD(this Image image)
        {
            if (image is null)
                return null;

            // Only the frame at scale 1 is used; when the icon has none, the result is null.
            if (image is Eto.Drawing.Icon icon)
            {
                var frame = icon.GetFrame(1f);
                image = frame?.Bitmap;
            }

            if (image is Bitmap bmp)
            {
                using var memory = new MemoryStream();
                // TIFF is used as the intermediate format, and the stream is rewound so the
                // System.Drawing constructor reads from the start.
                bmp.Save(memory, ImageFormat.Tiff);
                memory.Position = 0;

                using var loaded = new System.Drawing.Bitmap(memory);
                return new System.Drawing.Bitmap(loaded);
            }
            else
                return null;
        }

        /// <summary>
        /// Returns a modified text so that it fits a certain width.
        /// If too wide, it truncates and puts an ellipsis a the end.
        /// </summary>
        public static string FitText(this string text, Font font, int width)
        {
            // Null, empty and whitespace-only text all give an empty string.
            if (string.IsNullOrWhiteSpace(text))
                return string.Empty;

            var truncated = false;
            // The budget subtracts the ellipsis width, so the returned text plus "..." stays under
            // the given width.
            var ellipsis = width - (int)font.MeasureString("...").Width;
            var measured = font.MeasureString(text);

            // Text is cut three characters at a time, so the result can be up to two characters
            // shorter than needed; text under three characters is never cut further.
            while (measured.Width >= ellipsis && text.Length >= 3)
            {
                text = text.Substring(0, (text.Length) - 3);
                measured = font.MeasureString(text);
                truncated = true;
            }

            if (truncated)
                return text += "...";

            return text;
        }
    }
}
