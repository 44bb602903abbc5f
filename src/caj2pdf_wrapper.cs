/*
 * Command-line entry point that converts CAJ, PDF and Word files into PDF, CAJ, text, Word, OFD or
 * page images, and reports page counts. Main checks the environment, picks a handler from the
 * first argument, and hands the remaining arguments to it. Each converter first loads the source
 * into one in-memory Spire PDF document, then writes that document out in the target form.
 * Progress goes to standard output as a percentage of a 0–1000 counter, and errors go to standard
 * error with their stack trace. The returned integer is 0 on success, 1 when a conversion throws,
 * or the nonzero code from Utils.CheckEnv.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

class CajConverter
{
    #region 常量
    /// <summary>
    /// First-argument names that Main routes to SimpleCajConvert; the text before '2' selects how
    /// the source is read and the text after it selects the output writer.
    /// </summary>
    public static string[] g_SimpleCajConvertClass = new string[] {
        "CCaj2Txt",
        "CCaj2Pdf",
        "CCaj2Word",
        "CCaj2Ofd",
        "CPdf2Caj",
        "CWord2Caj",
    };
    /// <summary>
    /// Names routed to the image exporters; Main checks each one's longer argument list separately.
    /// </summary>
    public static string[] g_Caj2ImageClass = new string[] {
        "CCaj2Image",
        "CCaj2LongImage",
    };
    public static string[] g_SimpleUtilFunction = new string[] {
        "GetCajPageCount",
        "GetWordPageCount",
        "GetPdfPageCount",
    };
    #endregion

    #region 命令行实现函数
    /// <summary>
    /// Converts in two stages: a reader chosen by the class-name prefix (CCaj2, CPdf2, CWord2)
    /// produces doc, then a writer chosen by the suffix saves it. indices is passed unchanged to
    /// the reader. Returns 0, or 1 after any exception, including an unmatched prefix or suffix.
    /// </summary>
    protected static int SimpleCajConvert(string szClassName, string szSrcPath, string szDstPath, List<int> indices = null)
    {
        int iErrorCode = 0;
        string szErrorMessage = "";
        int iProgress = 0;

        Spire.Pdf.PdfDocument doc = null;       // 源Caj或源Pdf或源Word读入后转换为doc后的内存结构
        try
        {
            string szConnectorClass = szClassName;          // 完整的转换类名，有转连接符‘2’
            string szInputFilePath = szSrcPath;             // 输入文件路径(Caj或Word或Pdf)
            string szOutputFilePath = szDstPath;            // 输出文件路径(Caj或Word或Pdf或Txt或Ofd)

            // Progress is kept in tenths of a percent, so 10 prints as 1.00%, and after the +233
            // and +334 steps it prints 24.30% and then 57.70%.
            iProgress += 10;
            Console.WriteLine(string.Format("{0:0.00}%", (iProgress * 1.0) / 10.0));
            // 从caj或office转换为doc
            if (szConnectorClass.StartsWith("CCaj2"))     // caj to doc/image/xxx
            {
                // The temporary PDF sits beside the source, e.g. a.caj becomes a.caj.pdf, and is
                // deleted once loaded; doc is set only when Utils.Caj2Pdf reports success.
                string szTmpPdfPath = szSrcPath + ".pdf";
                if (Utils.Caj2Pdf(szInputFilePath, szTmpPdfPath) == true)
                {
                    doc = SpireUtils.CreatePdfFromPdfFile(szTmpPdfPath, indices);
                    File.Delete(szTmpPdfPath);
                }
            }
            else if (szConnectorClass.StartsWith("CPdf2"))   // pdf to doc/image/xxx
            {
                // PDF input is loaded directly, with no temporary file.
                doc = SpireUtils.CreatePdfFromFile(szInputFilePath, indices);
            }
            else if (szConnectorClass.StartsWith("CWord2"))  // word to doc/image/xxx
            {
                string szTmpPdfPath = szSrcPath + ".pdf";
                if (OfficeUtils.Word2Pdf(szInputFilePath, szTmpPdfPath) == true)       // 优先采用pdf格式 避免word版式错乱
                {
                    doc = SpireUtils.CreatePdfFromPdfFile(szTmpPdfPath, indices);
                    File.Delete(szTmpPdfPath);
                }
                else
                {
                    // Reached when Word automation is unavailable or fails; Spire then reads the
                    // Word file itself.
                    doc = SpireUtils.CreatePdfFromWordFile(szInputFilePath, indices);
                }
            }
            else
            {
                throw new Exception("Unsupported format");
            }

            iProgress += 233;
            Console.WriteLine(string.Format("{0:0.00}%", (iProgress * 1.0) / 10.0));
            // 从doc转换为caj或office或txt
            if (szConnectorClass.EndsWith("2Pdf") || szConnectorClass.EndsWith("2Caj"))
            {
                // CAJ output is written through PdfSaveToFile, the same as PDF output.
                SpireUtils.PdfSaveToFile(doc, szOutputFilePath);
            }
            else if (szConnectorClass.EndsWith("2Txt"))
            {
                SpireUtils.PdfSaveToTxtFile(doc, szOutputFilePath);
            }
            else if (szConnectorClass.EndsWith("2Word"))
            {
                // The extension check is case-insensitive, so .DOC also gets the legacy format;
                // any other extension, including none, gets .docx.
                if (Path.GetExtension(szOutputFilePath).ToLower() == ".doc")
                {
                    SpireUtils.PdfSaveToDocFile(doc, szOutputFilePath);
                }
                else
                {
                    SpireUtils.PdfSaveToDocxFile(doc, szOutputFilePath);
                }
                             
            }
            else if (szConnectorClass.EndsWith("2Ofd"))
            {
                SpireUtils.PdfSaveToOfdFile(doc, szOutputFilePath);
            }
            else
            {
                throw new Exception("Unsupported format");
            }

            iProgress += 334;
            Console.WriteLine(string.Format("{0:0.00}%", (iProgress * 1.0) / 10.0));
        }
        catch (System.Exception ex)
        {
            // Any failure above lands here, including an unsupported class name; the message and
            // stack are kept for standard error.
            iErrorCode = 1;
            szErrorMessage = ex.Message + "\n" + ex.StackTrace;
        }

        // Disposal happens after the try, so doc is freed on both the success and failure paths.
        if (doc != null)
        {
            doc.Dispose();
        }
        // The final 100.00% line is printed only on success; on failure only the error text is
        // written, to standard error.
        iProgress = 1000;
        if (iErrorCode == 0)
        {
            Console.WriteLine(string.Format("{0:0.00}%", (iProgress * 1.0) / 10.0));
        }
        else
        {
            Console.Error.WriteLine(szErrorMessage);
        }

        return iErrorCode;
    }

    /// <summary>
    /// Exports pages of a CAJ file as separate images in szDstDir, passing extName and quality
    /// through to SpireUtils.PdfSaveToImages. The whole document is loaded with a null index list,
    /// and indices is applied at the export step instead.
    /// </summary>
    protected static int Caj2Images(string szSrcPath, string szDstDir, string extName, int quality, List<int> indices = null)
    {
        int iErrorCode = 0;
        string szErrorMessage = "";
        int iProgress = 0;

        Spire.Pdf.PdfDocument pdfDoc = null;       // 源Caj读入后转换为Pdf后的内存结构
        try
        {
            iProgress += 10;
            Console.WriteLine(string.Format("{0:0.00}%", (iProgress * 1.0) / 10.0));
            string szInputFilePath = szSrcPath;             // 输入文件路径(Caj)
            string szTmpPdfPath = szInputFilePath + ".pdf";
            if (Utils.Caj2Pdf(szInputFilePath, szTmpPdfPath) == true)
            {
                pdfDoc = SpireUtils.CreatePdfFromPdfFile(szTmpPdfPath, null);
                File.Delete(szTmpPdfPath);
            }
               
            string szDstDirPath = szDstDir;                 // 目标文件路径
            // CreateDirectory does nothing when the directory already exists, so reruns into the
            // same folder are fine.
            Directory.CreateDirectory(szDstDirPath);        // 如果不存在目录要先创建目录 否则无法生成图片!!!

            iProgress += 233;
            Console.WriteLine(string.Format("{0:0.00}%", (iProgress * 1.0) / 10.0));
            // The lambda captures iProgress, so each call advances the same counter. It adds the
            // fraction iVal/(iMaxVal-iMinVal) of the span still left below 990. Example: at 243
            // with iVal 1 over 0..4, it adds 0.25*747=186 and prints 42.90%. Because the remaining
            // span shrinks after each call, later increments shrink too.
            SpireUtils.ProgressCallback progress = (int iMinVal, int iMaxVal, int iVal, string szInfo) =>
            {
                double iStepScale = (iVal * 1.0) / (iMaxVal - iMinVal);
                double iCurTotalStep = iStepScale * (1000 - iProgress - 10);    // 必须写成左右表达式，编译器不支持double与int的复合运算
                iProgress += (int)iCurTotalStep;
                Console.WriteLine(string.Format("{0:0.00}%", (iProgress * 1.0) / 10.0));
            };
            // For szDstDir C:\out\book the files are prefixed book_; with a trailing separator
            // GetFileName returns an empty string, leaving just _.
            string szPageNamePrefix = Path.GetFileName(szDstDir) + "_";     // 用目录名作为图像页码前缀
            SpireUtils.PdfSaveToImages(pdfDoc, szDstDirPath, szPageNamePrefix, extName, quality, progress, indices);
        }
        catch (System.Exception ex)
        {
            iErrorCode = 1;
            szErrorMessage = ex.Message + "\n" + ex.StackTrace;
        }

        if (pdfDoc != null)
        {
            pdfDoc.Dispose();
        }
        iProgress = 1000;
        if (iErrorCode == 0)
        {
            Console.WriteLine(string.Format("{0:0.00}%", (iProgress * 1.0) / 10.0));
        }
        else
        {
            Console.Error.WriteLine(szErrorMessage);
        }

        return iErrorCode;
    }

    /// <summary>
    /// Same flow as Caj2Images, but pages are stitched into long images. bIsHorizontal and
    /// iMaxPageCountPerImage are handed to SpireUtils.PdfSaveToLongImages together with the naming,
    /// quality, progress callback and indices.
    /// </summary>
    protected static int Caj2LongImages(string szSrcPath, string szDstDir, string extName, bool bIsHorizontal, int iMaxPageCountPerImage, int quality, List<int> indices = null)
    {
        int iErrorCode = 0;
        string szErrorMessage = "";
        int iProgress = 0;

        Spire.Pdf.PdfDocument pdfDoc = null;       // 源Caj读入后转换为Pdf后的内存结构
        try
        {
            iProgress += 10;
            Console.WriteLine(string.Format("{0:0.00}%", (iProgress * 1.0) / 10.0));
            string szInputFilePath = szSrcPath;             // 输入文件路径(Caj)
            string szTmpPdfPath = szInputFilePath + ".pdf";
            if (Utils.Caj2Pdf(szInputFilePath, szTmpPdfPath) == true)
            {
                pdfDoc = SpireUtils.CreatePdfFromPdfFile(szTmpPdfPath, null);
                File.Delete(szTmpPdfPath);
            }

            string szDstDirPath = szDstDir;                 // 目标文件路径
            Directory.CreateDirectory(szDstDirPath);        // 如果不存在目录要先创建目录 否则无法生成图片!!!

            iProgress += 233;
            Console.WriteLine(string.Format("{0:0.00}%", (iProgress * 1.0) / 10.0));
            // Same shared-counter progress scheme as in Caj2Images.
            SpireUtils.ProgressCallback progress = (int iMinVal, int iMaxVal, int iVal, string szInfo) =>
            {
                double iStepScale = (iVal * 1.0) / (iMaxVal - iMinVal);
                double iCurTotalStep = iStepScale * (1000 - iProgress - 10);    // 必须写成左右表达式，编译器不支持double与int的复合运算
                iProgress += (int)iCurTotalStep;
                Console.WriteLine(string.Format("{0:0.00}%", (iProgress * 1.0) / 10.0));
            };
            string szPageNamePrefix = Path.GetFileName(szDstDir) + "_";     // 用目录名作为图像页码前缀
            SpireUtils.PdfSaveToLongImages(pdfDoc, bIsHorizontal, iMaxPageCountPerImage, szDstDirPath, szPageNamePrefix, extName, quality, progress, indices);
        }
        catch (System.Exception ex)
        {
            iErrorCode = 1;
            szErrorMessage = ex.Message + "\n" + ex.StackTrace;
        }

        if (pdfDoc != null)
        {
            pdfDoc.Dispose();
        }
        iProgress = 1000;
        if (iErrorCode == 0)
        {
            Console.WriteLine(string.Format("{0:0.00}%", (iProgress * 1.0) / 10.0));
        }
        else
        {
            Console.Error.WriteLine(szErrorMessage);
        }

        return iErrorCode;
    }
    #endregion

    #region 辅助函数
    /// <summary>
    /// Parses a JSON integer array such as "[0,2,5]" into a list; malformed text makes the catch
    /// return null, and that null is passed on to the converters as their indices.
    /// </summary>
    protected static List<int> ParseIntArray(string szText)
    {
        try
        {
            return JsonConvert.DeserializeObject<List<int>>(szText);
        }
        catch (System.Exception ex)
        {
            return null;
        }
    }

    /// <summary>
    /// Returns the CAJ page count cast to int, or -1 if Utils.GetCajFilePageCount throws.
    /// </summary>
    protected static int GetCajPageCount(string szSrcPath)
    {
        int iPageCount = -1;
        try
        {
           iPageCount = (int)Utils.GetCajFilePageCount(szSrcPath);
        }
        catch (System.Exception ex)
        {
            iPageCount = -1;
        }

        return iPageCount;
    }

    /// <summary>
    /// Tries Office/WPS automation first and swallows its exceptions. Because that call also
    /// returns -1 on its own failure, a -1 triggers the Spire fallback. If Spire also throws, -1 is
    /// returned.
    /// </summary>
    protected static int GetWordPageCount(string szSrcPath)
    {
        int iPageCount = -1;
        try
        {
            try{
                iPageCount = OfficeUtils.GetWordFilePageCount(szSrcPath);
            }
            catch (System.Exception ex)
            {
            }

            if(iPageCount == -1)
            {
                iPageCount = SpireUtils.GetWordFilePageCount(szSrcPath);
            }
        }
        catch (System.Exception ex)
        {
        }

        return iPageCount;
    }

    /// <summary>
    /// -1 signals any failure while reading the PDF.
    /// </summary>
    protected static int GetPdfPageCount(string szSrcPath)
    {
        int iPageCount = -1;
        try
        {
            iPageCount = SpireUtils.GetPdfFilePageCount(szSrcPath);
        }
        catch (System.Exception ex)
        {
            iPageCount = -1;
        }

        return iPageCount;
    }
    #endregion

    #region 主函数
    /// <summary>
    /// Returns the CheckEnv code unchanged when it is nonzero. With no arguments it returns 0
    /// without doing anything. An unrecognized command or too few arguments also falls through and
    /// returns 0 with no output.
    /// </summary>
    public static int Main(string[] args)
    {
        int iErrorCode = 0;

        iErrorCode = Utils.CheckEnv();
        if (iErrorCode == 0 && args.Length != 0)
        {
            Console.OutputEncoding = Encoding.UTF8;     // 设置输出编码
            // Reads and discards up to 1000 lines of standard input before dispatching; at end of
            // input ReadLine returns null at once, so a closed stdin does not stall the loop.
            for (int i = 0; i < 1000; ++i)
            {
                Console.ReadLine();                     // 清空首条 "123 hello"
            }

            // Expected form: class, source, destination, then an optional JSON page list.
            if (g_SimpleCajConvertClass.Contains(args[0]) && args.Length >= 3)
            {
                iErrorCode = SimpleCajConvert(args[0], args[1], args[2], ParseIntArray((args.Length >= 4) ? args[3] : ""));
            }
            else if (g_Caj2ImageClass.Contains(args[0]) && args.Length >= 4)
            {
                // CCaj2Image arguments: source, output directory, extension, quality, then an
                // optional JSON page list.
                if (args[0] == "CCaj2Image" && args.Length >= 5)            // 转图片
                {
                    iErrorCode = Caj2Images(args[1], args[2], args[3], Convert.ToInt32(args[4]), ParseIntArray((args.Length >= 6) ? args[5] : ""));
                }
                else if (args[0] == "CCaj2LongImage" && args.Length >= 7)      // 转长图(caj2例外，长宽总共4个参数)
                {
                    int iMaxPageCountPerImage = 0;
                    bool bIsHorizontal = false;
                    // A parse failure keeps the defaults false and 0; if args[4] fails, args[5] is
                    // never parsed.
                    try
                    {
                        bIsHorizontal = (int.Parse(args[4]) != 0);
                        iMaxPageCountPerImage = int.Parse(args[5]);           // 如果超出数据范围会抛出异常
                    }
                    catch (System.Exception ex)
                    {

                    }
                    iErrorCode = Caj2LongImages(args[1], args[2], args[3], bIsHorizontal, iMaxPageCountPerImage, Convert.ToInt32(args[6]), ParseIntArray((args.Length >= 8) ? args[7] : ""));
                }
            }
            else if(args[0] == "GetCajPageCount" && args.Length == 2)       // SzSrcPath
            {
                // Page-count commands need exactly two arguments and print page_count: N, with N =
                // -1 on failure; the exit code stays 0.
                int iPageCOunt = GetCajPageCount(args[1]);
                Console.WriteLine(string.Format("page_count: {0}", iPageCOunt));
            }
            else if(args[0] == "GetWordPageCount" && args.Length == 2)       // SzSrcPath
            {
                int iPageCount = GetWordPageCount(args[1]);
                Console.WriteLine(string.Format("page_count: {0}", iPageCount));
            }
            else if(args[0] == "GetPdfPageCount" && args.Length == 2)       // SzSrcPath
            {
                int iPageCOunt = GetPdfPageCount(args[1]);
                Console.WriteLine(string.Format("page_count: {0}", iPageCOunt));
            }
        }

        return iErrorCode;
    }
    #endregion
}
