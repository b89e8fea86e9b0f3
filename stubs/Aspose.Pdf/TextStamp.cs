// Stand-in for Aspose.Pdf's text stamps (see Document.cs): draws the text through PDFsharp.
using System.Drawing;
using Aspose.Pdf.Facades;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Snippets.Font;

namespace Aspose.Pdf
{
    /// <summary>Text drawn centred on a page, turned by RotateAngle degrees, at Opacity.</summary>
    public sealed class TextStamp
    {
        private readonly FormattedText text;

        static TextStamp()
        {
            if (GlobalFontSettings.FontResolver == null)
            {
                GlobalFontSettings.FontResolver = new FailsafeFontResolver();
            }
        }

        public TextStamp(FormattedText text)
        {
            this.text = text;
            Opacity = 1;
        }

        public double Opacity { get; set; }
        public double RotateAngle { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }

        internal void Draw(XGraphics gfx)
        {
            XGraphicsState state = gfx.Save();
            gfx.TranslateTransform(gfx.PageSize.Width / 2, gfx.PageSize.Height / 2);
            // PDF angles turn counter-clockwise; XGraphics' y axis points down.
            gfx.RotateTransform(-RotateAngle);
            Color color = text.textColor;
            XSolidBrush brush = new XSolidBrush(XColor.FromArgb((int)(Opacity * color.A), color.R, color.G, color.B));
            gfx.DrawString(text.text, new XFont(text.fontStyle.ToString(), text.size), brush, 0, 0, XStringFormats.Center);
            gfx.Restore(state);
        }
    }
}

namespace Aspose.Pdf.Facades
{
    public enum FontStyle
    {
        Helvetica
    }

    public enum EncodingType
    {
        Unicode
    }

    /// <summary>PDFsharp embeds a subset of the font and writes Unicode text whatever the encoding and embedding asked.</summary>
    public sealed class FormattedText
    {
        internal readonly string text;
        internal readonly Color textColor;
        internal readonly FontStyle fontStyle;
        internal readonly float size;

        public FormattedText(string text, Color textColor, Color backColor, FontStyle fontStyle, EncodingType encoding, bool embedded, float size)
        {
            this.text = text;
            this.textColor = textColor;
            this.fontStyle = fontStyle;
            this.size = size;
        }
    }
}
