// Spire.Pdf.Graphics（付费库）的替代实现：只含本程序调用的成员，在 PdfSharpCore 的 XGraphics 上绘制文本与图像。
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using System;
using System.Drawing;
using System.IO;

namespace Spire.Pdf.Graphics
{
    public enum PdfLayoutBreakType
    {
        FitPage,
    }

    public enum PdfLayoutType
    {
        Paginate,
    }

    public enum PdfTextAlignment
    {
        Left,
    }

    public class PdfMargins
    {
        internal float Margin;

        public PdfMargins(float margin)
        {
            Margin = margin;
        }
    }

    public class PdfCanvas
    {
        private PdfPageBase m_page;

        internal PdfCanvas(PdfPageBase page)
        {
            m_page = page;
        }

        /// <summary>
        /// 页面去掉边距后的可绘制区域
        /// </summary>
        public SizeF ClientSize
        {
            get { return new SizeF((float)m_page.Page.Width.Point - 2 * m_page.Margin, (float)m_page.Page.Height.Point - 2 * m_page.Margin); }
        }

        public void DrawImage(PdfImage image, float x, float y, float width, float height)
        {
            using (XGraphics graphics = XGraphics.FromPdfPage(m_page.Page))
            {
                graphics.DrawImage(image.Image, m_page.Margin + x, m_page.Margin + y, width, height);
            }
        }
    }

    public class PdfImage
    {
        internal XImage Image;

        public static PdfImage FromStream(Stream stream)
        {
            byte[] arrData = StreamHelper.ReadAll(stream);
            return new PdfImage() { Image = XImage.FromStream(() => new MemoryStream(arrData)) };
        }

        public int Width
        {
            get { return Image.PixelWidth; }
        }

        public int Height
        {
            get { return Image.PixelHeight; }
        }
    }

    public class PdfTrueTypeFont
    {
        internal XFont Font;

        /// <summary>
        /// The style of the passed Font is dropped and text is always drawn Regular, whereas
        /// Spire.Pdf takes the style from the Font.
        /// </summary>
        public PdfTrueTypeFont(System.Drawing.Font font, float size, bool unicode)
        {
            // 字体族名取系统匹配到的字体
            Font = new XFont(font.FontFamily.Name, size, XFontStyle.Regular, new XPdfFontOptions(unicode ? PdfFontEncoding.Unicode : PdfFontEncoding.WinAnsi));
        }
    }

    public class PdfBrush
    {
        internal XBrush Brush;
    }

    public static class PdfBrushes
    {
        public static PdfBrush Black
        {
            get { return new PdfBrush() { Brush = XBrushes.Black }; }
        }
    }

    public class PdfTextLayout
    {
        public PdfLayoutBreakType Break { get; set; }

        public PdfLayoutType Layout { get; set; }
    }

    public class PdfStringFormat
    {
        public PdfTextAlignment Alignment { get; set; }

        public float LineSpacing { get; set; }
    }

    public class PdfTextWidget
    {
        private string m_text;
        private PdfTrueTypeFont m_font;
        private PdfBrush m_brush;

        public PdfTextWidget(string text, PdfTrueTypeFont font, PdfBrush brush)
        {
            m_text = text;
            m_font = font;
            m_brush = brush;
        }

        public PdfStringFormat StringFormat { get; set; }

        /// <summary>
        /// 在bounds内左对齐折行绘制文本，超出页面时续写到新页面
        /// </summary>
        public void Draw(PdfPageBase page, RectangleF bounds, PdfTextLayout layout)
        {
            // StringFormat.Alignment and layout.Break are never read, so text is always
            // left-aligned and a new page starts only when a line would pass bounds.Bottom under
            // Paginate; Spire.Pdf honours both settings.
            XGraphics graphics = XGraphics.FromPdfPage(page.Page);
            double dLineHeight = m_font.Font.GetHeight() + StringFormat.LineSpacing;
            double dTop = bounds.Top;
            foreach (string szParagraph in m_text.Replace("\r", "").Split('\n'))
            {
                int iStart = 0;
                do
                {
                    // 尽量多地放入字符，能在空格处断行时在空格处断行
                    int iEnd = iStart + 1;
                    while (iEnd < szParagraph.Length && graphics.MeasureString(szParagraph.Substring(iStart, iEnd + 1 - iStart), m_font.Font).Width <= bounds.Width)
                    {
                        iEnd++;
                    }
                    int iSpace = (iEnd < szParagraph.Length) ? szParagraph.LastIndexOf(' ', iEnd - 1, iEnd - iStart) : -1;
                    if (iSpace > iStart)
                    {
                        iEnd = iSpace + 1;
                    }
                    iEnd = Math.Min(iEnd, szParagraph.Length);

                    if (dTop + dLineHeight > bounds.Bottom && layout.Layout == PdfLayoutType.Paginate)
                    {
                        graphics.Dispose();
                        page = page.Owner.Pages.Add();
                        graphics = XGraphics.FromPdfPage(page.Page);
                        bounds = new RectangleF(bounds.X, 0, bounds.Width, page.Canvas.ClientSize.Height);
                        dTop = bounds.Top;
                    }
                    graphics.DrawString(szParagraph.Substring(iStart, iEnd - iStart), m_font.Font, m_brush.Brush,
                        new XRect(page.Margin + bounds.Left, page.Margin + dTop, bounds.Width, dLineHeight), XStringFormats.TopLeft);
                    dTop += dLineHeight;
                    iStart = iEnd;
                }
                while (iStart < szParagraph.Length);
            }
            graphics.Dispose();
        }
    }
}
