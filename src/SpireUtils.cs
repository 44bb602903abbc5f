/*
 * Converts documents between PDF, OFD, Word, plain text and image files using Spire.Pdf and
 * Spire.Doc, with Aspose.Imaging used to re-compress PNG output. Most paths go through an
 * in-memory PdfDocument. The Create methods load or convert a source into one and can keep only
 * the listed zero-based pages. The PdfSaveTo methods write that document out as PDF, OFD, DOC,
 * DOCX, text, one image per page, or stitched long images. The static constructor sets the
 * licenses and registers the code-page encoding provider before any member runs, and the image
 * methods report progress through ProgressCallback.
 */
using Newtonsoft.Json.Linq;
using Spire.Doc;
using Spire.Pdf;
using Spire.Pdf.Conversion;
using Spire.Pdf.Graphics;
using Spire.Pdf.Texts;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;

class SpireUtils
{
    /// <summary>
    /// License key that the static constructor passes to InitLicence, which applies it to both
    /// Spire.Pdf and Spire.Doc.
    /// </summary>
    private static string SPIRE_KEY = "<SPIRE_LICENSE_KEY>";

    /// <summary>
    /// Base64 text that InitLicence decodes into a stream for the Aspose.Imaging license;
    /// InitLicence reads this field directly, whatever key argument it is given.
    /// </summary>
    private static string ASPOSE_KEY = "<ASPOSE_LICENSE_BASE64>";

    /// <summary>
    /// PDF外加工进度条回调函数
    /// </summary>
    /// <param name="iMinVal">当前任务要求的最小进度</param>
    /// <param name="iMaxVal">当前任务要求的最大进度</param>
    /// <param name="iVal">当前任务的进度</param>
    /// <param name="szInfo">调试信息</param>
    public delegate void ProgressCallback(int iMinVal, int iMaxVal, int iVal, string szInfo);

    /// <summary>
    /// Runs once before the class is first used, so every public method already has the licenses
    /// set and the extra code pages available.
    /// </summary>
    static SpireUtils()
    {
        InitLicence(SPIRE_KEY);

        // 注册编码提供器
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
    }

    /// <summary>
    /// 根据字符串写入激活信息
    /// </summary>
    /// <param name="key"></param>
    public static void InitLicence(string key)
    {
        // The same key goes to both Spire libraries; the Aspose license below does not use the key
        // argument.
        Spire.Pdf.License.LicenseProvider.SetLicenseKey(key);
        Spire.Doc.License.LicenseProvider.SetLicenseKey(key);

        // 应用证书
        try
        {
            // Both the Base64 decoding and SetLicense are inside the try, and any exception is
            // caught and discarded, so this part never throws out of InitLicence.
            var license = new Aspose.Imaging.License();
            using (var stream = new MemoryStream(Convert.FromBase64String(ASPOSE_KEY)))
            {
                license.SetLicense(stream);
            }
        }
        catch (System.Exception ex)
        {
        }
    }

    /// <summary>
    /// 根据文件创建PDF文档对象
    /// </summary>
    /// <param name="filePath">文件路径</param>
    /// <param name="indices">额外处理指定页面索引</param>
    /// <returns></returns>
    public static PdfDocument CreatePdfFromFile(string filePath, List<int> indices = null)
    {
        // The path is opened as a PDF without any format conversion, so this does the same work as
        // CreatePdfFromPdfFile.
        PdfDocument pdfDoc = new PdfDocument(filePath);

        // 删除部分页面
        if (indices != null && indices.Count > 0 && pdfDoc != null)
        {
            // Walking from the last page down keeps the indices of the pages not yet visited
            // stable while pages are removed. Example: with 5 pages and indices {0, 3}, pages 4, 2
            // and 1 are removed, leaving original pages 0 and 3 in their order. Indices past the
            // end never match anything, and a null or empty list keeps every page.
            for (int i = pdfDoc.Pages.Count - 1; i >= 0; i--)
            {
                if (!indices.Contains(i))
                {
                    pdfDoc.Pages.RemoveAt(i);
                }
            }
        }
        return pdfDoc;
    }

    /// <summary>
    /// 获取OFD文件的页面数
    /// </summary>
    /// <param name="filePath"></param>
    /// <returns></returns>
    public static int GetOfdFilePageCount(string filePath)
    {
        // PageCount is read before the converter is disposed.
        OfdConverter ofd_conv = new OfdConverter(filePath);
        int pageCount = ofd_conv.PageCount;
        ofd_conv.Dispose();
        return pageCount;
    }

    /// <summary>
    /// 获取PDF文件的页面数
    /// </summary>
    /// <param name="filePath"></param>
    /// <returns></returns>
    public static int GetPdfFilePageCount(string filePath)
    {
        // The document is disposed when the using block exits, after the count has been read.
        using (PdfDocument pdfDoc = new PdfDocument(filePath))
        {
            int pageCount = pdfDoc.Pages.Count;
            return pageCount;
        }
    }

    /// <summary>
    /// 获取Word(doc/docx/wps)文件的页面数
    /// </summary>
    /// <param name="filePath"></param>
    /// <returns></returns>
    public static int GetWordFilePageCount(string filePath)
    {
        // Spire.Doc computes PageCount from the loaded document; the document is disposed on
        // return.
        using (var document = new Document(filePath))
        {
            return document.PageCount;
        }
    }

    /// <summary>
    /// 根据PDF文件创建PDF文档对象
    /// </summary>
    /// <param name="filePath"></param>
    /// <param name="indices"></param>
    /// <returns></returns>
    public static PdfDocument CreatePdfFromPdfFile(string filePath, List<int> indices = null)
    {
        // Same filtering as CreatePdfFromFile: every page whose zero-based index is not listed is
        // removed, working in descending order.
        PdfDocument pdfDoc = new PdfDocument(filePath);

        // 删除部分页面
        if (indices != null && indices.Count > 0 && pdfDoc != null)
        {
            for (int i = pdfDoc.Pages.Count - 1; i >= 0; i--)
            {
                if (!indices.Contains(i))
                {
                    pdfDoc.Pages.RemoveAt(i);
                }
            }
        }
        return pdfDoc;
    }

    /// <summary>
    /// 根据OFD文件创建PDF文档对象
    /// </summary>
    /// <param name="filePath"></param>
    /// <param name="indices"></param>
    /// <returns></returns>
    public static PdfDocument CreatePdfFromOfdFile(string filePath, List<int> indices = null)
    {
        PdfDocument pdfDoc = null;
        // The OFD is converted while the read-only file stream is open, and the pages are then
        // filtered the same way as in CreatePdfFromFile.
        using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
        {
            pdfDoc = CreatePdfFromOfd(stream);
            // 删除部分页面
            if (indices != null && indices.Count > 0 && pdfDoc != null)
            {
                for (int i = pdfDoc.Pages.Count - 1; i >= 0; i--)
                {
                    if (!indices.Contains(i))
                    {
                        pdfDoc.Pages.RemoveAt(i);
                    }
                }
            }
            return pdfDoc;
        }
    }

    /// <summary>
    /// 根据OFD字节流创建PDF文档对象
    /// </summary>
    /// <param name="stream"></param>
    /// <returns></returns>
    public static PdfDocument CreatePdfFromOfd(Stream stream)
    {
        // The OFD is rendered as PDF into a memory stream, which is rewound to position 0 so
        // PdfDocument reads it from the start.
        OfdConverter ofdConverter = new OfdConverter(stream);
        using (MemoryStream pdfStream = new MemoryStream())
        {
            ofdConverter.ToPdf(pdfStream);
            pdfStream.Position = 0;
            return new PdfDocument(pdfStream);
        }
    }

    /// <summary>
    /// 根据文本创建PDF文档对象
    /// </summary>
    /// <param name="text"></param>
    /// <param name="indices"></param>
    /// <returns></returns>
    public static PdfDocument CreatePdfFromText(string text, List<int> indices = null)
    {
        PdfDocument pdfDoc = new PdfDocument();
        PdfPageBase pdfPage = pdfDoc.Pages.Add();
        // YaHei at 12 points, with the third argument enabling Unicode text in the TrueType font.
        PdfTrueTypeFont font = new PdfTrueTypeFont(new Font("Microsoft YaHei", 12F), 12F, true);
        PointF location = new PointF(0f, 0f);
        PdfBrush brush = PdfBrushes.Black;
        PdfTextLayout layout = new PdfTextLayout();
        // A FitPage break with Paginate layout lets the widget flow onto further pages once the
        // text fills the first page's client area.
        layout.Break = PdfLayoutBreakType.FitPage;
        layout.Layout = PdfLayoutType.Paginate;
        PdfStringFormat strFormat = new PdfStringFormat();
        strFormat.Alignment = PdfTextAlignment.Left;
        strFormat.LineSpacing = 10f;
        PdfTextWidget textWidget = new PdfTextWidget(text, font, brush);
        textWidget.StringFormat = strFormat;
        // The bounds start at the top-left corner of the client area and cover its full size.
        RectangleF bounds = new RectangleF(location, pdfPage.Canvas.ClientSize);
        textWidget.Draw(pdfPage, bounds, layout);
        return pdfDoc;
    }

    /// <summary>
    /// 根据Word文件创建PDF文档对象
    /// </summary>
    /// <param name="filePath"></param>
    /// <param name="indices"></param>
    /// <returns></returns>
    public static PdfDocument CreatePdfFromWordFile(string filePath, List<int> indices = null)
    {
        PdfDocument pdfDoc = null;
        using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
        {
            // The Word file is converted while the read-only stream is open, then its pages are
            // filtered the same way as in CreatePdfFromFile.
            pdfDoc = CreatePdfFromWord(stream);
            // 删除部分页面
            if (indices != null && indices.Count > 0 && pdfDoc != null)
            {
                for (int i = pdfDoc.Pages.Count - 1; i >= 0; i--)
                {
                    if (!indices.Contains(i))
                    {
                        pdfDoc.Pages.RemoveAt(i);
                    }
                }
            }
            return pdfDoc;
        }
    }

    /// <summary>
    /// 根据Word字节流创建PDF文档对象
    /// </summary>
    /// <param name="stream"></param>
    /// <returns></returns>
    public static PdfDocument CreatePdfFromWord(Stream stream)
    {
        // The Word document is saved to PDF in memory with all fonts embedded, then reloaded from
        // position 0 as a PdfDocument.
        Document wordDoc = new Document(stream);
        using (MemoryStream pdfStream = new MemoryStream())
        {
            ToPdfParameterList op = new ToPdfParameterList
            {
                IsEmbeddedAllFonts = true
            };
            wordDoc.SaveToStream(pdfStream, op);
            pdfStream.Position = 0;
            return new PdfDocument(pdfStream);
        }
    }

    /// <summary>
    /// 根据图片集合创建PDF文档对象
    /// </summary>
    /// <param name="imagePaths"></param>
    /// <param name="progressCallback"></param>
    /// <returns></returns>
    public static PdfDocument CreatePdfFromImages(List<string> imagePaths, ProgressCallback progressCallback = null)
    {
        // 创建一个新的PDF文件

        PdfDocument pdfDoc = new PdfDocument();
        // Counts the images placed so far; this count is the progress value, and imagePaths.Count
        // is the maximum.
        int iIdx = 0;
        // 遍历图片路径列表，将每个图片逐一添加到新的PDF文件中
        foreach (string szPath in imagePaths)
        {
            float x = 0;
            float y = 0;
            // Each image gets its own page, sized to the image plus 20 on each axis with a margin
            // of 10 on every side, so drawing at (0, 0) lands inside the margin. Example: an
            // 800x600 image produces an 820x620 page.
            using (Image image = Image.FromFile(szPath))
            {
                // 将原始图片调整为更方便排版的尺寸
                PdfPageBase pdfPage = pdfDoc.Pages.Add(new SizeF(image.Width + 20, image.Height + 20), new PdfMargins(10));

                using (var stream = new MemoryStream())
                {
                    // The image is re-encoded as PNG in memory and rewound before PdfImage reads
                    // it, so the source file type does not reach PdfImage.
                    image.Save(stream, ImageFormat.Png);
                    stream.Position = 0;
                    PdfImage pdfImage = PdfImage.FromStream(stream);
                    // The image is drawn at PdfImage's own width and height, with no scaling.
                    pdfPage.Canvas.DrawImage(pdfImage, x, y, pdfImage.Width, pdfImage.Height);
                    iIdx++;
                    if (progressCallback != null)
                    {
                        // The message holds the zero-based index, which is why it uses iIdx - 1
                        // after the increment.
                        progressCallback(0, imagePaths.Count, iIdx, $"img_index:{iIdx - 1}, img_path:\"{szPath}\"");
                    }
                }
            }
        }
        return pdfDoc;
    }

    /// <summary>
    /// 保存PDF内存对象到指定文件
    /// </summary>
    /// <param name="pdfDoc"></param>
    /// <param name="dstPath"></param>
    /// <returns></returns>
    public static string PdfSaveToFile(PdfDocument pdfDoc, string dstPath)
    {
        // Saves the document as PDF and returns the same path it was given, so calls can be
        // chained.
        pdfDoc.SaveToFile(dstPath, Spire.Pdf.FileFormat.PDF);
        return dstPath;
    }

    /// <summary>
    /// 保存PDF内存对象到指定文件
    /// </summary>
    /// <param name="pdfDoc"></param>
    /// <param name="dstPath"></param>
    /// <returns></returns>
    public static string PdfSaveToOfdFile(PdfDocument pdfDoc, string dstPath)
    {
        // Same as PdfSaveToFile, but the output format is OFD.
        pdfDoc.SaveToFile(dstPath, Spire.Pdf.FileFormat.OFD);
        return dstPath;
    }

    /// <summary>
    /// 保存PDF内存对象到指定文件
    /// </summary>
    /// <param name="pdfDoc"></param>
    /// <param name="dstPath"></param>
    /// <returns></returns>
    public static string PdfSaveToDocFile(PdfDocument pdfDoc, string dstPath)
    {
        // The PDF is first written to an in-memory DOC, rewound, loaded by Spire.Doc and then
        // saved to the target path in Doc format.
        MemoryStream intputStream = new MemoryStream();
        pdfDoc.SaveToStream(intputStream, Spire.Pdf.FileFormat.DOC);
        intputStream.Position = 0;
        Document wordDoc = new Document(intputStream);

        wordDoc.SaveToFile(dstPath, Spire.Doc.FileFormat.Doc);
        return dstPath;
    }

    /// <summary>
    /// 保存PDF内存对象到指定文件
    /// </summary>
    /// <param name="pdfDoc"></param>
    /// <param name="dstPath"></param>
    /// <returns></returns>
    public static string PdfSaveToDocxFile(PdfDocument pdfDoc, string dstPath)
    {
        // Same round trip as PdfSaveToDocFile, but through an in-memory DOCX and saved in Docx
        // format.
        MemoryStream intputStream = new MemoryStream();
        pdfDoc.SaveToStream(intputStream, Spire.Pdf.FileFormat.DOCX);
        intputStream.Position = 0;
        Document wordDoc = new Document(intputStream);

        wordDoc.SaveToFile(dstPath, Spire.Doc.FileFormat.Docx);
        return dstPath;
    }

    /// <summary>
    /// 保存PDF内存对象到指定文件
    /// </summary>
    /// <param name="pdfDoc"></param>
    /// <param name="dstPath"></param>
    /// <returns></returns>
    public static string PdfSaveToTxtFile(PdfDocument pdfDoc, string dstPath)
    {
        // The text of every page is joined by GetPdfText and written as UTF-8.
        var pdf_text = GetPdfText(pdfDoc);

        File.WriteAllText(dstPath, pdf_text, Encoding.UTF8);
        return dstPath;
    }

    /// <summary>
    /// 将PDF对象保存成图片集合
    /// </summary>
    /// <param name="pdfDoc"></param>
    /// <param name="dstDir"></param>
    /// <param name="prefixName"></param>
    /// <param name="extName"></param>
    /// <param name="quality"></param>
    /// <param name="indices"></param>
    /// <returns></returns>
    public static List<string> PdfSaveToImages(PdfDocument pdfDoc, string dstDir, string prefixName, string extName, int quality, ProgressCallback progressCallback, List<int> indices = null)
    {
        // Stays null until the first image is written, so if no pages are exported the method
        // returns null rather than an empty list.
        List<string> dstPathList = null;
        extName = extName.ToLower();
        // Quality is clamped to 0..100 before it is used for the encoder parameter and for the PNG
        // compression level.
        if (quality < 0) { quality = 0; }
        else if (quality > 100) { quality = 100; }
        ImageCodecInfo imgCodec = null;
        if (extName == "jpg" || extName == "jpeg")
        {
            // Only jpg/jpeg, png and bmp select an encoder. Matching is on the encoder's
            // FormatDescription, and First throws if no installed encoder matches.
            imgCodec = ImageCodecInfo.GetImageEncoders().First(x => x.FormatDescription == "JPEG");
        }
        else if (extName == "png")
        {
            imgCodec = ImageCodecInfo.GetImageEncoders().First(x => x.FormatDescription == "PNG");
        }
        else if (extName == "bmp")
        {
            imgCodec = ImageCodecInfo.GetImageEncoders().First(x => x.FormatDescription == "BMP");
        }

        using (EncoderParameters encoderParameters = new EncoderParameters(1))
        {
            // The only encoder parameter is quality, passed as a long.
            encoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
            if (indices != null && indices.Count > 0)
            {
                // Indices are used in the order listed. The loop stops at the first index that is
                // not below the page count, so the indices after it are not exported.
                for (int i = 0; i < indices.Count && indices[i] < pdfDoc.Pages.Count; i++)
                {
                    // The page is rendered, then copied into a Bitmap for encoding; both are
                    // disposed after each page. File names use the one-based page number, so index
                    // 2 with prefix "p" and extension "png" becomes "p3.png".
                    using (Image image = pdfDoc.SaveAsImage(indices[i]))
                    using (Bitmap bitmap = new Bitmap(image))
                    {
                        // 保存选择的页为图片
                        var dstPath = Utils.GetAdaptedFilePath(dstDir, $"{prefixName}{indices[i] + 1}.{extName}");
                        bitmap.Save(dstPath, imgCodec, encoderParameters);
                        if (dstPathList == null)
                        {
                            dstPathList = new List<string>();
                        }
                        dstPathList.Add(dstPath);
                        if (progressCallback != null)
                        {
                            // Progress is the number of images written so far against the number
                            // of requested indices.
                            progressCallback?.Invoke(0, indices.Count, dstPathList.Count, "");
                        }
                    }
                }
            }
            else
            {
                // With no index list, every page is exported, and PNG output also goes through the
                // re-compression step below.
                for (int i = 0; i < pdfDoc.Pages.Count; i++)
                {
                    using (Image image = pdfDoc.SaveAsImage(i))
                    using (Bitmap bitmap = new Bitmap(image))
                    {
                        // 保存选择的页为图片
                        var dstPath = Utils.GetAdaptedFilePath(dstDir, $"{prefixName}{i + 1}.{extName}");
                        bitmap.Save(dstPath, imgCodec, encoderParameters);
                        // 针对PNG图像量化压缩
                        if (extName == "png")
                        {
                            // Maps quality inversely onto 0..9: quality 100 gives 0, quality 0
                            // gives 9, and quality 50 gives (int)4.5 = 4.
                            int compLevel = (int)(9 - ((quality / 100.0) * 9));
                            try
                            {
                                // The encoded file is moved to a .bak path, loaded by
                                // Aspose.Imaging and rewritten at the original path as a
                                // progressive, indexed-colour PNG with a 32-colour palette taken
                                // from the image. The finally block removes the .bak file whether
                                // or not this succeeds.
                                File.Move(dstPath, dstPath + ".bak");
                                using (var img = Aspose.Imaging.Image.Load(dstPath + ".bak"))
                                {
                                    img.Save(dstPath, new Aspose.Imaging.ImageOptions.PngOptions()
                                    {
                                        CompressionLevel = compLevel,
                                        Progressive = true,
                                        ColorType = Aspose.Imaging.FileFormats.Png.PngColorType.IndexedColor,
                                        Palette = Aspose.Imaging.ColorPaletteHelper.GetCloseImagePalette((Aspose.Imaging.RasterImage)img, 32)
                                    });
                                }
                            }
                            finally
                            {
                                // 删除已使用过的临时文件，避免不必要的问题
                                try { File.Delete(dstPath + ".bak"); } catch { }
                            }
                        }
                        if (dstPathList == null)
                        {
                            dstPathList = new List<string>();
                        }
                        dstPathList.Add(dstPath);
                        if (progressCallback != null)
                        {
                            // Progress is the number of images written against the total page
                            // count.
                            progressCallback?.Invoke(0, pdfDoc.Pages.Count, dstPathList.Count, "");
                        }
                    }
                }
            }
            return dstPathList;
        }
    }

    /// <summary>
    /// 将PDF对象保存成图片集合
    /// </summary>
    /// <param name="pdfDoc"></param>
    /// <param name="dstDir"></param>
    /// <param name="prefixName"></param>
    /// <param name="extName"></param>
    /// <param name="quality"></param>
    /// <param name="indices"></param>
    /// <returns></returns>
    public static List<string> PdfSaveToLongImages
    (
        PdfDocument pdfDoc,
        bool bIsHorizontal,
        int iMaxPageCountPerImage,
        string dstDir,
        string prefixName,
        string extName,
        int quality,
        ProgressCallback progressCallback,
        List<int> indices = null
    )
    {
        // Pages are first rendered into batches, and each batch is then stitched into one image.
        // subTasks starts with one empty batch so the first page has somewhere to go.
        List<string> dstPathList = null;
        // 拆分子集
        List<List<System.Drawing.Image>> subTasks = new List<List<System.Drawing.Image>> { new List<System.Drawing.Image>() };
        int subCount = 0; // 子集数量计数
        int pageCount = 0; // 页码总数量计数

        extName = extName.ToLower();
        if (quality < 0) { quality = 0; }
        else if (quality > 100) { quality = 100; }
        ImageCodecInfo imgCodec = null;
        if (extName == "jpg" || extName == "jpeg")
        {
            imgCodec = ImageCodecInfo.GetImageEncoders().First(x => x.FormatDescription == "JPEG");
        }
        else if (extName == "png")
        {
            imgCodec = ImageCodecInfo.GetImageEncoders().First(x => x.FormatDescription == "PNG");
        }
        else if (extName == "bmp")
        {
            imgCodec = ImageCodecInfo.GetImageEncoders().First(x => x.FormatDescription == "BMP");
        }

        using (EncoderParameters encoderParameters = new EncoderParameters(1))
        {
            encoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
            if (indices != null && indices.Count > 0)
            {
                for (int i = 0; i < indices.Count && indices[i] < pdfDoc.Pages.Count; i++)
                {
                    // 导出每页为图片并转成位图对象
                    var img = pdfDoc.SaveAsImage(indices[i]);
                    // A new batch starts once the current batch holds iMaxPageCountPerImage pages;
                    // zero or a negative value puts every page into a single batch. Example: 7
                    // pages with a limit of 3 give batches of 3, 3 and 1.
                    if (iMaxPageCountPerImage > 0 && subCount >= iMaxPageCountPerImage)
                    {
                        subTasks.Add(new List<System.Drawing.Image> { });
                        subCount = 0;
                    }
                    // 分批次加入子集
                    subTasks[subTasks.Count - 1].Add(img);
                    subCount++;
                    pageCount++;
                    if (progressCallback != null)
                    {
                        // The rendering phase reports on a scale of 0..500 in proportion to the
                        // pages rendered; for example, 3 of 4 pages gives (int)(0.75 * 500) = 375.
                        double percent = (pageCount * 1.0) / indices.Count;
                        progressCallback(0, 500, (int)(percent * 500), "");
                    }
                }
            }
            else
            {
                // Same batching as the indexed branch, over every page in order.
                for (int i = 0; i < pdfDoc.Pages.Count; i++)
                {
                    // 导出每页为图片并转成位图对象
                    var img = pdfDoc.SaveAsImage(i);
                    if (iMaxPageCountPerImage > 0 && subCount >= iMaxPageCountPerImage)
                    {
                        subTasks.Add(new List<System.Drawing.Image> { });
                        subCount = 0;
                    }
                    // 分批次加入子集
                    subTasks[subTasks.Count - 1].Add(img);
                    subCount++;
                    pageCount++;
                    if (progressCallback != null)
                    {
                        double percent = (pageCount * 1.0) / pdfDoc.Pages.Count;
                        progressCallback(0, 500, (int)(percent * 500), "");
                    }
                }
            }

            if (progressCallback != null)
            {
                // Marks the rendering phase as complete at 500.
                progressCallback(0, 500, 500, "");
            }

            // 按每页拼接
            for (int i = 0; i < subTasks.Count; i++)
            {
                var subList = subTasks[i];

                // 计算高度（横向时）或宽度（纵向时）的最大值
                int maxWidth = 0, maxHeight = 0;
                // A horizontal strip uses the height of the tallest page in the batch; a vertical
                // strip uses the width of the widest page.
                if (bIsHorizontal)
                {
                    maxHeight = subList.Max(img => img.Height);
                }
                else
                {
                    maxWidth = subList.Max(img => img.Width);
                }
                // 创建一个大图对象来容纳所有图像对象
                List<Rectangle> rectangles = new List<Rectangle>();
                // Each page is scaled to the shared size keeping its aspect ratio, and placed
                // right after the previous one while the other dimension adds up. Example
                // (horizontal): pages of 600x800 and 1200x1600 give maxHeight 1600; the first is
                // widened to 600*1600/800 = 1200, which gives rectangles (0,0,1200,1600) and
                // (1200,0,1200,1600) on a 2400x1600 canvas.
                for (var j = 0; j < subList.Count; j++)
                {
                    var bitmap = subList[j];
                    int width = 0, height = 0;
                    if (bIsHorizontal)
                    {
                        height = maxHeight;
                        if (bitmap.Height != maxHeight)
                        {
                            width = (int)((double)bitmap.Width * maxHeight / bitmap.Height);
                        }
                        else
                        {
                            width = bitmap.Width;
                        }
                        maxWidth += width;
                        rectangles.Add(new Rectangle(maxWidth - width, 0, width, height));
                    }
                    else
                    {
                        width = maxWidth;
                        if (bitmap.Width != maxWidth)
                        {
                            height = (int)((double)bitmap.Height * maxWidth / bitmap.Width);
                        }
                        else
                        {
                            height = bitmap.Height;
                        }
                        maxHeight += height;
                        rectangles.Add(new Rectangle(0, (maxHeight - height), width, height));
                    }
                }

                // 创建长图对象
                Bitmap longBitmap = new Bitmap(maxWidth, maxHeight);
                Graphics graphics = Graphics.FromImage(longBitmap);
                for (int j = 0; j < subList.Count; j++)
                {
                    // Each page image is drawn from its full source area into its computed
                    // rectangle, then disposed straight away.
                    using var bitmap = subList[j];
                    Rectangle rect = rectangles[j];
                    Rectangle srcRect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
                    graphics.DrawImage(bitmap, rect, srcRect, GraphicsUnit.Pixel);
                }

                // 保存选择的页为图片
                var dstPath = Utils.GetAdaptedFilePath(dstDir, $"{prefixName}{i + 1}.{extName}");
                // Each batch is named by its one-based batch number, not by a page number.
                longBitmap.Save(dstPath, imgCodec, encoderParameters);
                // 针对PNG图像量化压缩
                if (extName == "png")
                {
                    // Same quality-to-level mapping and .bak re-compression as in PdfSaveToImages,
                    // applied to each stitched image.
                    int compLevel = (int)(9 - ((quality / 100.0) * 9));
                    try
                    {
                        File.Move(dstPath, dstPath + ".bak");
                        using (var img = Aspose.Imaging.Image.Load(dstPath + ".bak"))
                        {
                            img.Save(dstPath, new Aspose.Imaging.ImageOptions.PngOptions()
                            {
                                CompressionLevel = compLevel,
                                Progressive = true,
                                ColorType = Aspose.Imaging.FileFormats.Png.PngColorType.IndexedColor,
                                Palette = Aspose.Imaging.ColorPaletteHelper.GetCloseImagePalette((Aspose.Imaging.RasterImage)img, 32)
                            });
                        }
                    }
                    finally
                    {
                        // 删除已使用过的临时文件，避免不必要的问题
                        try { File.Delete(dstPath + ".bak"); } catch { }
                    }
                }
                if (dstPathList == null)
                {
                    dstPathList = new List<string>();
                }
                dstPathList.Add(dstPath);
                if (progressCallback != null)
                {
                    // The stitching phase reports against 500..1000. The value is (int)(i /
                    // pageCount * 500), where i is the zero-based batch index; for example, batch
                    // 1 with 10 pages in total reports 50.
                    double percent = (i * 1.0 / pageCount);
                    progressCallback(500, 1000, (int)(percent * 500), "");
                }
            }
            if (progressCallback != null)
            {
                // Final report of 1000 once every batch has been saved.
                progressCallback(0, 1000, 1000, "");
            }
            // Returns null if no pages were rendered, since dstPathList is created only when the
            // first file is added.
            return dstPathList;
        }
    }

    /// <summary>
    /// 获取PDF文本内容
    /// </summary>
    /// <param name="pdfDoc"></param>
    /// <returns></returns>
    public static string GetPdfText(PdfDocument pdfDoc)
    {
        // Text from each page is appended directly, with no separator between pages.
        StringBuilder stringBuilder = new StringBuilder();
        foreach (var page in pdfDoc.Pages)
        {
            PdfTextExtractor pdfTextExtractor = new PdfTextExtractor((PdfPageBase)page);

            PdfTextExtractOptions extractOptions = new PdfTextExtractOptions();//Initialize PdfTextExtractOptions class object
            // Simple extraction is turned on for every page before its text is extracted.
            extractOptions.IsSimpleExtraction = true;//set extraction options 

            stringBuilder.Append(pdfTextExtractor.ExtractText(extractOptions));//Invoke Extrattexts method

        }
        return stringBuilder.ToString();
    }
}
