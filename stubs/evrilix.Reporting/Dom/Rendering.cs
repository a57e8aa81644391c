// Stand-in for the reporting engine: the SVG picture of a Dom object (its rectangle with its text).
using System.Globalization;
using System.Net;
using System.Text;

namespace evrilix.Reporting.Dom
{
    internal static class SvgRenderer
    {
        private static double ToNumber(string value)
        {
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? number : 0;
        }

        /// <summary>
        /// Writes an SVG file holding a rectangle of the given size and the text lines inside it.
        /// </summary>
        internal static void Write(string fileName, string width, string height, IEnumerable<string> lines)
        {
            Write(fileName, null, null, width, height, lines);
        }

        /// <summary>
        /// The same for an object placed on the page: its position goes into the picture's x and y.
        /// </summary>
        internal static void Write(string fileName, string left, string top, string width, string height, IEnumerable<string> lines)
        {
            var w = Math.Max(ToNumber(width), 1);
            var h = Math.Max(ToNumber(height), 1);
            var inv = CultureInfo.InvariantCulture;
            var svg = new StringBuilder();
            svg.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            svg.AppendFormat(inv, "<svg xmlns=\"http://www.w3.org/2000/svg\"{2} width=\"{0}\" height=\"{1}\" viewBox=\"0 0 {0} {1}\">", w, h,
                left == null ? "" : string.Format(inv, " x=\"{0}\" y=\"{1}\"", ToNumber(left), ToNumber(top)));
            svg.AppendFormat(inv, "<rect x=\"0\" y=\"0\" width=\"{0}\" height=\"{1}\" fill=\"none\" stroke=\"black\" stroke-width=\"{2}\"/>", w, h, Math.Max(w, h) / 500);
            var fontSize = Math.Min(h, w) / 6;
            var y = fontSize;
            foreach (var line in lines ?? Enumerable.Empty<string>())
            {
                svg.AppendFormat(inv, "<text x=\"{0}\" y=\"{1}\" font-size=\"{2}\">{3}</text>", fontSize / 4, y, fontSize, WebUtility.HtmlEncode(line ?? ""));
                y += fontSize * 1.2;
            }
            svg.Append("</svg>");
            File.WriteAllText(fileName, svg.ToString(), new UTF8Encoding(false));
        }
    }
}
