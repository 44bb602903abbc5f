/*
 * Builds test inputs from one three-page PDF and runs the converter's Main in-process with the
 * console redirected. MakeInput writes source.pdf with MakePdf, then wraps it as one of the input
 * kinds, using Header for fixed-size headers. Run returns Main's exit code together with what was
 * written to standard output and error, and PdfTexts reads the pages back for comparison.
 */
using PdfSharpCore.Drawing;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

// 程序经Console收发，测试逐个运行
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// 测试输入的生成，以及像父程序那样运行命令
/// </summary>
static class Samples
{
    public static readonly string[] Texts = { "First page", "Second page", "Third page" };

    /// <summary>
    /// 在新的临时目录中生成一种输入：caj、caj-without-root-pages、kdh、hn、pdf，其他为文本文件
    /// </summary>
    public static string MakeInput(string szKind, out string szDir)
    {
        szDir = Directory.CreateTempSubdirectory("caj2pdf-test-").FullName;
        string szPath = Path.Combine(szDir, szKind + ".caj");
        byte[] arrPdf = MakePdf(Path.Combine(szDir, "source.pdf"), Texts);
        byte[] arrData;
        if (szKind.StartsWith("caj"))
        {
            // PDF的对象，去掉/Catalog(以及根/Pages)，后接同号的无效对象与尾部数据
            string[] objects = Regex.Matches(Encoding.Latin1.GetString(arrPdf), @"\d+ 0 obj.*?endobj", RegexOptions.Singleline)
                .Select(m => m.Value).Where(o => !o.Contains("/Catalog") && (szKind == "caj" || !o.Contains("/Type /Pages"))).ToArray();
            // Objects are joined by CRLF, then each number is repeated as an empty object, so 5 0
            // obj ... endobj is followed later by 5 0 obj null endobj, and the body ends with
            // index.
            string szBody = string.Join("\r\n", objects) + "\n" + string.Join("\n", objects.Select(o => o.Substring(0, o.IndexOf(" obj")) + " obj null endobj")) + "\r\nindex";
            // This builds a 0x30-byte header holding 3 at 0x10, 0x20 at 0x14 and 0x30 at 0x20;
            // 0x30 is the header length, so the body starts right after it.
            arrData = Header("CAJ\0", 0x30, 0x10, Texts.Length, 0x14, 0x20, 0x20, 0x30).Concat(Encoding.Latin1.GetBytes(szBody)).ToArray();
        }
        else if (szKind == "kdh")
        {
            // The KDH input is the tag, then the PDF from byte 254 with byte i XORed by the key
            // character at i % 6, then four zero bytes left unencoded.
            arrData = new byte[254 + arrPdf.Length + 4];
            Encoding.ASCII.GetBytes("KDH ").CopyTo(arrData, 0);
            for (int i = 0; i < arrPdf.Length; i++)
            {
                arrData[254 + i] = (byte)(arrPdf[i] ^ "FZHMEI"[i % 6]);
            }
        }
        else if (szKind == "hn")
        {
            // The hn input is only a 256-byte header with the page count 7 at 0x90.
            arrData = Header("HN\0\0", 0x100, 0x90, 7);
        }
        else
        {
            arrData = (szKind == "pdf") ? arrPdf : Encoding.UTF8.GetBytes("not a CAJ file");
        }
        File.WriteAllBytes(szPath, arrData);
        return szPath;
    }

    /// <summary>
    /// 每页一段文本的PDF
    /// </summary>
    public static byte[] MakePdf(string szPath, params string[] texts)
    {
        using (PdfSharpCore.Pdf.PdfDocument pdfDoc = new PdfSharpCore.Pdf.PdfDocument())
        {
            foreach (string szText in texts)
            {
                using (XGraphics graphics = XGraphics.FromPdfPage(pdfDoc.AddPage()))
                {
                    graphics.DrawString(szText, new XFont("DejaVu Sans", 20), XBrushes.Black, new XPoint(72, 100));
                }
            }
            pdfDoc.Save(szPath);
        }
        return File.ReadAllBytes(szPath);
    }

    /// <summary>
    /// 文件头：类型标记，再按(偏移, Int32值)写入
    /// </summary>
    private static byte[] Header(string szKind, int iLength, params int[] arrFields)
    {
        byte[] arrHeader = new byte[iLength];
        Encoding.Latin1.GetBytes(szKind).CopyTo(arrHeader, 0);
        for (int i = 0; i < arrFields.Length; i += 2)
        {
            // Fields come in (offset, value) pairs, written in machine byte order; an odd count
            // would index past the array.
            BitConverter.GetBytes(arrFields[i + 1]).CopyTo(arrHeader, arrFields[i]);
        }
        return arrHeader;
    }

    /// <summary>
    /// 像父程序那样运行一条命令：标准输入为"123 hello"
    /// </summary>
    public static (int Code, string Output, string Error) Run(params string[] args)
    {
        StringWriter output = new StringWriter();
        StringWriter error = new StringWriter();
        // Console streams are process-wide, so each run replaces them for its own call.
        Console.SetIn(new StringReader("123 hello\n"));
        Console.SetOut(output);
        Console.SetError(error);
        int iCode = CajConverter.Main(args);
        return (iCode, output.ToString(), error.ToString());
    }

    /// <summary>
    /// PDF各页的文本
    /// </summary>
    public static string[] PdfTexts(string szPath)
    {
        using (UglyToad.PdfPig.PdfDocument pdfDoc = UglyToad.PdfPig.PdfDocument.Open(szPath))
        {
            return pdfDoc.GetPages().Select(page => page.Text.Trim()).ToArray();
        }
    }
}
