using System;
using System.Linq;
using System.Collections.Generic;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Languages;

namespace RhinoCodeEditor.Extensions
{
    public static class RhinoCodeExtensions
    {
        /// <summary>
        /// Gets the <c>Name + Version</c> of the <see cref="ILanguage"/> instance.
        /// </summary>
        public static string GetTitle(this ILanguage lang) => lang.Id.GetTitle();

        /// <summary>
        /// Gets the <c>Name + Description + Version</c> of the <see cref="ILanguage"/> instance.
        /// </summary>
        public static string GetDetailedTitle(this ILanguage lang) => lang.Id.GetDetailedTitle();

        /// <summary>
        /// Gets the <c>Name + Version</c> of the <see cref="LanguageIdentity"/>.
        /// </summary>
        public static string GetTitle(this LanguageIdentity langId)
        {
            var builder = new System.Text.StringBuilder();
            builder.Append(langId.Name);
            builder.Append(' ');
            builder.Append(langId.Version.Major.ToString());
            // Major version 0 also shows the minor version, so 0.9 stays "0.9" while 3.9 shows as
            // "3".
            if (langId.Version.Major == 0)
            {
                builder.Append('.');
                builder.Append(langId.Version.Minor.ToString());
            }

            return builder.ToString();
        }

        /// <summary>
        /// Gets the version info of the <see cref="LanguageIdentity"/> instance.
        /// </summary>
        public static string GetDetailedTitle(this LanguageIdentity langId) => $"{langId.Name} {langId.Version}";

        /// <summary>
        /// Formats the timespan instance.
        /// </summary>
        public static string Format(this TimeSpan timeSpan)
        {
            // Positive spans use a fixed hours-minutes-seconds format, which drops whole days;
            // zero and negative spans use the default format.
            if (timeSpan.TotalSeconds > 0)
                return timeSpan.ToString(@"hh\:mm\:ss\.fff");

            return timeSpan.ToString();
        }

        /// <summary>
        /// Returns the sum of all the time spans.
        /// </summary>
        public static TimeSpan Sum(this IEnumerable<TimeSpan> timeSpans)
        {
            // An empty sequence sums to TimeSpan.Zero; adding spans throws OverflowException past
            // TimeSpan.MaxValue.
            var result = new TimeSpan();

            foreach (var timeSpan in timeSpans)
            {
                result += timeSpan;
            }

            return result;
        }

        /// <summary>
        /// Exchanges this font to an Eto font.
        /// </summary>
        public static Eto.Drawing.Font ToEtoFont(this Font font)
        {
            if (font.IsStyled)
            {
                // A typeface is looked up by its name matching the display font's style; when none
                // matches, the plain family is used.
                foreach (var typeface in new Eto.Drawing.FontFamily(font.Family).Typefaces)
                {
                    if (typeface.Name == font.Style)
                        return new Eto.Drawing.Font(typeface, font.Size);
                }
            }

            return new Eto.Drawing.Font(font.Family, font.Size);
        }

        /// <summary>
        /// Exchanges this font to an Rhino font.
        /// </summary>
        public static Font ToDisplayFont(this Eto.Drawing.Font font)
        {
            var typeface = font.Typeface;

            // A blank or missing typeface name gives a font with no style.
            if (typeface is not null && !string.IsNullOrWhiteSpace(typeface.Name))
                return new Font(font.FamilyName, font.Size, typeface.Name);
            else
                return new Font(font.FamilyName, font.Size);
        }

        /// <summary>
        /// Exchanges this color for an Eto color.
        /// </summary>
        public static Eto.Drawing.Color ToEtoColor(this Color color)
        {
            return Eto.Drawing.Color.FromArgb(color.Red, color.Green, color.Blue, color.Alpha);
        }

        /// <summary>
        /// Exchanges this color for an Rhino color.
        /// </summary>
        public static Color ToDisplayColor(this Eto.Drawing.Color color)
        {
            // Convert.ToByte keeps the Eto byte channels in order as alpha, red, green, blue.
            return new Color(Convert.ToByte(color.Ab), Convert.ToByte(color.Rb), Convert.ToByte(color.Gb), Convert.ToByte(color.Bb));
        }

        /// <summary>
        /// Exchanges this <see cref="Bitmap"/> instance for an Eto bitmap.
        /// </summary>
        public static Eto.Drawing.Bitmap ToEtoBitmap(this Bitmap bitmap)
        {
            return new Eto.Drawing.Bitmap(bitmap.Bytes);
        }

        /// <summary>
        /// Exchanges this <see cref="Bitmap"/> instance for a System.Drawing bitmap.
        /// </summary>
        public static System.Drawing.Bitmap ToSDBitmap(this Bitmap bitmap)
        {
            // Raw bytes are copied straight into a premultiplied 32-bit bitmap, so the source
            // bytes must already use that layout and have no row padding.
            var newBmp = new System.Drawing.Bitmap(bitmap.Width, bitmap.Height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);

            var rect = new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height);
            var data = newBmp.LockBits(rect, System.Drawing.Imaging.ImageLockMode.WriteOnly, newBmp.PixelFormat);

            // The copy uses the source array length, so a buffer longer than width times height
            // times four overruns the locked bits.
            System.Runtime.InteropServices.Marshal.Copy(bitmap.Bytes, 0, data.Scan0, bitmap.Bytes.Length);
            newBmp.UnlockBits(data);

            return newBmp;
        }

        /// <summary>
        /// Exchanges this <see cref="Eto.Drawing.Bitmap"/> instance for a <see cref="Bitmap"/>.
        /// </summary>
        public static Bitmap ToDisplayBitmap(this Eto.Drawing.Bitmap bitmap)
        {
            // The bitmap travels as PNG bytes together with its width.
            return new Bitmap(bitmap.ToByteArray(Eto.Drawing.ImageFormat.Png), bitmap.Width);
        }

        /// <summary>
        /// Exchanges this <see cref="System.Drawing.Bitmap"/> instance for a <see cref="Bitmap"/>.
        /// </summary>
        public static Bitmap ToDisplayBitmap(this System.Drawing.Bitmap bitmap)
        {
            // Only 32-bit ARGB formats are converted; any other pixel format yields Bitmap.Empty.
            if (bitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppPArgb ||
                bitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppArgb)
            {
                var data = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height),
                                           System.Drawing.Imaging.ImageLockMode.ReadOnly,
                                           bitmap.PixelFormat);

                // Stride can include row padding, so the copied buffer covers whole rows and not
                // just width times four.
                var byteCount = data.Stride * bitmap.Height;
                var bytes = new byte[byteCount];
                System.Runtime.InteropServices.Marshal.Copy(data.Scan0, bytes, 0, byteCount);
                bitmap.UnlockBits(data);

                return new Bitmap(bytes, bitmap.Width);
            }

            return Bitmap.Empty;
        }

        /// <summary>
        /// Gets the Eto SVG bitmap for this SVG instance.
        /// </summary>
        public static Eto.Drawing.Bitmap ToEtoBitmap(this Svg svg, Eto.Drawing.Size size, Appearance appearance = Appearance.Light)
        {
            // Missing SVG data gives a blank bitmap of the requested size instead of a render.
            if(string.IsNullOrEmpty(svg.SvgData))
                return new Eto.Drawing.Bitmap(size, Eto.Drawing.PixelFormat.Format32bppRgba);

            // The last argument asks for the light variant only when the appearance is Light.
            return Rhino.UI.ImageResources.CreateEtoBitmap(svg.SvgData, size.Width, size.Height, appearance == Appearance.Light);
        }
    }
}
