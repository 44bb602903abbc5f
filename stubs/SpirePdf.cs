// Spire.Pdf（付费库）的替代实现：只含本程序调用的成员。
// 文档的读写与绘制交给 PdfSharpCore，页面图像交给 PDFtoImage，文本提取交给 PdfPig，
// OFD 转换交给 Ofdrw.Net，Word 由 DocumentFormat.OpenXml 写出（.doc 再经 LibreOffice 转换）。
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Ofdrw.Net.Converter.Pdf.Converters;
using Ofdrw.Net.Reader.Readers;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;
using Spire.Pdf.Graphics;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;

namespace Spire.Pdf
{
    public enum FileFormat
    {
        PDF,
        OFD,
        DOC,
        DOCX,
    }

    public class PdfDocument : IDisposable
    {
        internal PdfSharpCore.Pdf.PdfDocument Document;

        public PdfDocument()
        {
            Document = new PdfSharpCore.Pdf.PdfDocument();
        }

        public PdfDocument(string filePath)
        {
            Document = PdfReader.Open(new MemoryStream(File.ReadAllBytes(filePath)), PdfDocumentOpenMode.Modify);
        }

        public PdfDocument(Stream stream)
        {
            Document = PdfReader.Open(new MemoryStream(StreamHelper.ReadAll(stream)), PdfDocumentOpenMode.Modify);
        }

        public PdfPageCollection Pages
        {
            get { return new PdfPageCollection(this); }
        }

        public void SaveToFile(string filePath, FileFormat fileFormat)
        {
            using (FileStream stream = File.Create(filePath))
            {
                SaveToStream(stream, fileFormat);
            }
        }

        public void SaveToStream(Stream stream, FileFormat fileFormat)
        {
            if (fileFormat == FileFormat.OFD)
            {
                new PdfToOfdConverter().ConvertAsync(new MemoryStream(ToBytes()), stream, null, CancellationToken.None).GetAwaiter().GetResult();
            }
            else if (fileFormat == FileFormat.DOCX)
            {
                SaveToDocx(stream);
            }
            else if (fileFormat == FileFormat.DOC)
            {
                // 先写出docx，再由LibreOffice转换为Word 97格式
                MemoryStream docxStream = new MemoryStream();
                SaveToDocx(docxStream);
                docxStream.Position = 0;
                using (Spire.Doc.Document wordDoc = new Spire.Doc.Document(docxStream))
                {
                    stream.Write(wordDoc.Convert("doc"));
                }
            }
            else
            {
                Document.Save(stream, false);
            }
        }

        public System.Drawing.Image SaveAsImage(int pageIndex)
        {
            // 96 dpi、白色底渲染
            MemoryStream pngStream = new MemoryStream();
            PDFtoImage.Conversion.SavePng(pngStream, ToBytes(), pageIndex, null, new PDFtoImage.RenderOptions(Dpi: 96, BackgroundColor: SkiaSharp.SKColors.White));
            return System.Drawing.Image.FromStream(pngStream);
        }

        public void Dispose()
        {
            Document.Dispose();
        }

        internal byte[] ToBytes()
        {
            MemoryStream stream = new MemoryStream();
            Document.Save(stream, false);
            return stream.ToArray();
        }

        /// <summary>
        /// 从iStart起iCount页的文本，每页为其文本行
        /// </summary>
        internal List<string[]> GetPageLines(int iStart, int iCount)
        {
            using (UglyToad.PdfPig.PdfDocument pigDoc = UglyToad.PdfPig.PdfDocument.Open(ToBytes()))
            {
                return Enumerable.Range(iStart + 1, iCount).Select(i => ContentOrderTextExtractor.GetText(pigDoc.GetPage(i)).Split('\n')).ToList();
            }
        }

        /// <summary>
        /// Only the text lines that PdfPig extracts reach the Word file here, one paragraph per
        /// line with page breaks between pages; Spire.Pdf's own Word conversion also carries over
        /// images, fonts and page layout.
        /// </summary>
        private void SaveToDocx(Stream stream)
        {
            // 每行一个段落，页与页之间插入分页符
            Body body = new Body();
            List<string[]> pageLines = GetPageLines(0, Document.PageCount);
            for (int i = 0; i < pageLines.Count; i++)
            {
                if (i > 0)
                {
                    body.Append(new Paragraph(new Run(new Break() { Type = BreakValues.Page })));
                }
                foreach (string szLine in pageLines[i])
                {
                    body.Append(new Paragraph(new Run(new Text(szLine.TrimEnd('\r')) { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve })));
                }
            }
            using (WordprocessingDocument wordDoc = WordprocessingDocument.Create(stream, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                wordDoc.AddMainDocumentPart().Document = new DocumentFormat.OpenXml.Wordprocessing.Document(body);
            }
        }
    }

    public class PdfPageCollection : IEnumerable<PdfPageBase>
    {
        private PdfDocument m_owner;

        internal PdfPageCollection(PdfDocument owner)
        {
            m_owner = owner;
        }

        public int Count
        {
            get { return m_owner.Document.PageCount; }
        }

        public void RemoveAt(int index)
        {
            m_owner.Document.Pages.RemoveAt(index);
        }

        public PdfPageBase Add()
        {
            // 默认A4页面，边距40
            return new PdfPageBase(m_owner, m_owner.Document.AddPage(), 40);
        }

        public PdfPageBase Add(SizeF size, PdfMargins margins)
        {
            PdfPage page = m_owner.Document.AddPage();
            page.Width = size.Width;
            page.Height = size.Height;
            return new PdfPageBase(m_owner, page, margins.Margin);
        }

        public IEnumerator<PdfPageBase> GetEnumerator()
        {
            return m_owner.Document.Pages.Cast<PdfPage>().Select(page => new PdfPageBase(m_owner, page, 0)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class PdfPageBase
    {
        internal PdfDocument Owner;
        internal PdfPage Page;
        internal float Margin;

        internal PdfPageBase(PdfDocument owner, PdfPage page, float margin)
        {
            Owner = owner;
            Page = page;
            Margin = margin;
        }

        public PdfCanvas Canvas
        {
            get { return new PdfCanvas(this); }
        }
    }

    internal static class StreamHelper
    {
        /// <summary>
        /// 从当前位置读出流的其余内容
        /// </summary>
        internal static byte[] ReadAll(Stream stream)
        {
            MemoryStream memoryStream = new MemoryStream();
            stream.CopyTo(memoryStream);
            return memoryStream.ToArray();
        }
    }
}

namespace Spire.Pdf.License
{
    public static class LicenseProvider
    {
        public static void SetLicenseKey(string key)
        {
            // 替代实现不接受任何密钥，不启用任何授权
        }
    }
}

namespace Spire.Pdf.Texts
{
    public class PdfTextExtractOptions
    {
        public bool IsSimpleExtraction { get; set; }
    }

    public class PdfTextExtractor
    {
        private PdfPageBase m_page;

        public PdfTextExtractor(PdfPageBase page)
        {
            m_page = page;
        }

        /// <summary>
        /// options is ignored here, so IsSimpleExtraction makes no difference and every call runs
        /// the same PdfPig content-order extraction; in Spire.Pdf that flag switches to simple
        /// extraction.
        /// </summary>
        public string ExtractText(PdfTextExtractOptions options)
        {
            int iIndex = m_page.Owner.Document.Pages.Cast<PdfPage>().ToList().IndexOf(m_page.Page);
            return string.Join("\n", m_page.Owner.GetPageLines(iIndex, 1)[0]) + "\n";
        }
    }
}

namespace Spire.Pdf.Conversion
{
    public class OfdConverter : IDisposable
    {
        private MemoryStream m_ofdStream;

        public OfdConverter(string filePath)
        {
            m_ofdStream = new MemoryStream(File.ReadAllBytes(filePath));
        }

        public OfdConverter(Stream stream)
        {
            m_ofdStream = new MemoryStream(StreamHelper.ReadAll(stream));
        }

        public int PageCount
        {
            get { return new OfdReader().ReadAsync(new MemoryStream(m_ofdStream.ToArray()), CancellationToken.None).GetAwaiter().GetResult().Pages.Count; }
        }

        public void ToPdf(Stream stream)
        {
            new Ofdrw.Net.Converter.Pdf.Converters.OfdToPdfConverter().ConvertAsync(new MemoryStream(m_ofdStream.ToArray()), stream, null, CancellationToken.None).GetAwaiter().GetResult();
        }

        public void Dispose()
        {
            m_ofdStream.Dispose();
        }
    }
}
