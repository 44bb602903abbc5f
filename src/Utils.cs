/*
 * Extracts a PDF from CAJ-family files and counts their pages, choosing the method from the first
 * four bytes read as Latin-1. Caj2Pdf and GetCajFilePageCount read the whole file and classify it
 * with GetCajKind. GetPdfData returns "%PDF" data unchanged, XOR-decodes "KDH " data, and for
 * "CAJ\0" hands off to BuildPdfFromCajBody, which rebuilds a complete PDF around the stored
 * objects. Page counts for "CAJ\0" and "HN\0\0" come from header integers, while "KDH " and "%PDF"
 * are counted by opening the extracted PDF with Spire.Pdf. CheckEnv is a separate probe for GDI+.
 */
using Spire.Pdf;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

class Utils
{
    /// <summary>
    /// 检查运行环境：转换需要GDI+(System.Drawing)
    /// </summary>
    /// <returns>0表示可以转换，否则为错误码</returns>
    public static int CheckEnv()
    {
        int iErrorCode = 0;
        try
        {
            // Creating a 1x1 bitmap forces System.Drawing to load GDI+, so a missing native
            // library shows up as the exception caught below.
            using (Bitmap bitmap = new Bitmap(1, 1))
            {
            }
        }
        catch (System.Exception ex)
        {
            iErrorCode = 1;
            Console.Error.WriteLine("GDI+ (libgdiplus) is not available: " + ex.Message);
        }

        return iErrorCode;
    }

    /// <summary>
    /// 把Caj文件中的PDF写入目标文件
    /// </summary>
    /// <param name="szSrcPath">Caj文件路径</param>
    /// <param name="szDstPath">PDF文件路径</param>
    /// <returns>不能转换的Caj类型返回false</returns>
    public static bool Caj2Pdf(string szSrcPath, string szDstPath)
    {
        bool bSuccess = false;
        // GetPdfData gives null for kinds it cannot extract, including "HN\0\0" and unrecognised
        // files, so nothing is written and false is returned; read and write errors propagate as
        // exceptions.
        byte[] arrPdf = GetPdfData(File.ReadAllBytes(szSrcPath));
        if (arrPdf != null)
        {
            File.WriteAllBytes(szDstPath, arrPdf);
            bSuccess = true;
        }

        return bSuccess;
    }

    /// <summary>
    /// 获取Caj文件的页面数
    /// </summary>
    /// <param name="szSrcPath"></param>
    /// <returns>不能识别的文件返回-1</returns>
    public static int GetCajFilePageCount(string szSrcPath)
    {
        int iPageCount = -1;
        byte[] arrData = File.ReadAllBytes(szSrcPath);
        string szKind = GetCajKind(arrData);
        if (szKind == "CAJ\0")
        {
            // The header stores the page count as a 32-bit integer at 0x10; BuildPdfFromCajBody
            // reads the same field for the /Count of any /Pages node it adds.
            iPageCount = BitConverter.ToInt32(arrData, 0x10);
        }
        else if (szKind == "HN\0\0")
        {
            iPageCount = BitConverter.ToInt32(arrData, 0x90);
        }
        else if (szKind == "KDH " || szKind == "%PDF")
        {
            using (PdfDocument pdfDoc = new PdfDocument(new MemoryStream(GetPdfData(arrData))))
            {
                iPageCount = pdfDoc.Pages.Count;
            }
        }

        return iPageCount;
    }

    /// <summary>
    /// 获取目录中该文件的路径
    /// </summary>
    /// <param name="szDir"></param>
    /// <param name="szFileName"></param>
    /// <returns></returns>
    public static string GetAdaptedFilePath(string szDir, string szFileName)
    {
        return Path.Combine(szDir, szFileName);
    }

    /// <summary>
    /// Caj类型：文件的前4个字节
    /// </summary>
    private static string GetCajKind(byte[] arrData)
    {
        // A file shorter than 4 bytes gives a shorter string that matches no kind, so it is
        // treated as unrecognised; Latin-1 maps each byte to one char, so "CAJ\0" compares byte
        // for byte.
        return Encoding.Latin1.GetString(arrData, 0, Math.Min(4, arrData.Length));
    }

    /// <summary>
    /// 取出Caj文件中的PDF
    /// </summary>
    /// <param name="arrData">Caj文件内容</param>
    /// <returns>不含PDF的Caj类型返回null</returns>
    private static byte[] GetPdfData(byte[] arrData)
    {
        string szKind = GetCajKind(arrData);
        if (szKind == "%PDF")
        {
            return arrData;
        }
        else if (szKind == "KDH ")
        {
            // 从第254字节起与密钥"FZHMEI"循环异或，截至最后一个%%EOF
            byte[] arrKey = Encoding.ASCII.GetBytes("FZHMEI");
            // The encoded PDF starts 254 bytes in; a file of 254 bytes or fewer gives an empty
            // array, and then null below because no %%EOF is found.
            byte[] arrPdf = new byte[Math.Max(arrData.Length - 254, 0)];
            for (int i = 0; i < arrPdf.Length; i++)
            {
                // The key repeats every 6 bytes, e.g. decoded byte i=7 uses key index 7 % 6 = 1,
                // the letter 'Z'.
                arrPdf[i] = (byte)(arrData[254 + i] ^ arrKey[i % arrKey.Length]);
            }
            int iEof = Encoding.Latin1.GetString(arrPdf).LastIndexOf("%%EOF", StringComparison.Ordinal);
            // Bytes after the last marker are dropped, and +5 keeps the 5-char "%%EOF" itself; a
            // marker found at 1000 keeps bytes 0 to 1004.
            return (iEof < 0) ? null : arrPdf.Take(iEof + 5).ToArray();
        }
        else if (szKind == "CAJ\0")
        {
            return BuildPdfFromCajBody(arrData);
        }

        return null;
    }

    /// <summary>
    /// 由CAJ类型文件的PDF对象补齐文件头、/Catalog、缺失的/Pages、xref和trailer
    /// </summary>
    /// <param name="arrData">Caj文件内容</param>
    /// <returns></returns>
    private static byte[] BuildPdfFromCajBody(byte[] arrData)
    {
        // Offset 0x14 holds the position of another 32-bit field, and that field gives the byte
        // offset where the PDF object bodies start.
        int iPageCount = BitConverter.ToInt32(arrData, 0x10);
        int iBodyStart = BitConverter.ToInt32(arrData, BitConverter.ToInt32(arrData, 0x14));
        // Because Latin-1 is one byte per char, string indexes here and the builder lengths below
        // equal byte offsets.
        string szData = Encoding.Latin1.GetString(arrData);      // 单字节编码，字符位置即字节偏移
        int iBodyEnd = szData.LastIndexOf("endobj", StringComparison.Ordinal) + "endobj".Length;
        string szBody = szData.Substring(iBodyStart, iBodyEnd - iBodyStart);

        // 拆分对象，对象号重复时保留第一个
        Dictionary<int, string> dictObjects = new Dictionary<int, string>();
        List<int> listObjectNumbers = new List<int>();
        // The lazy .*? with Singleline makes each match span newlines but stop at the first endobj
        // after its header; only objects written with generation 0 are picked up.
        foreach (Match match in Regex.Matches(szBody, @"(\d+) 0 obj.*?endobj", RegexOptions.Singleline))
        {
            int iNumber = int.Parse(match.Groups[1].Value);
            // TryAdd keeps the first copy of a repeated object number, and listObjectNumbers keeps
            // first-seen order, which becomes the order objects are written out.
            if (dictObjects.TryAdd(iNumber, match.Value))
            {
                listObjectNumbers.Add(iNumber);
            }
        }

        // 页面的/Parent所指的/Pages对象缺失时补写
        Regex parentRegex = new Regex(@"/Parent\s+(\d+)\s+0\s+R");
        Dictionary<int, int> dictParents = new Dictionary<int, int>();     // 对象号 -> 其/Parent的对象号
        foreach (int iNumber in listObjectNumbers)
        {
            Match parentMatch = parentRegex.Match(dictObjects[iNumber]);
            if (parentMatch.Success)
            {
                dictParents.Add(iNumber, int.Parse(parentMatch.Groups[1].Value));
            }
        }
        foreach (int iParent in dictParents.Values.Distinct().Where(i => !dictObjects.ContainsKey(i)).ToList())
        {
            // Kids are every object whose /Parent is this number, in first-seen order, and /Count
            // is the header's total page count rather than the number of kids; e.g. a missing
            // object 3 referenced by objects 5 and 8 becomes "3 0 obj << /Type /Pages /Kids [5 0 R
            // 8 0 R] /Count N >> endobj".
            string szKids = string.Join(" ", listObjectNumbers.Where(i => dictParents.GetValueOrDefault(i, -1) == iParent).Select(i => i + " 0 R"));
            dictObjects.Add(iParent, string.Format("{0} 0 obj\n<< /Type /Pages /Kids [{1}] /Count {2} >>\nendobj", iParent, szKids, iPageCount));
            listObjectNumbers.Add(iParent);
        }

        // 页面树的根：没有/Parent的/Pages对象
        int iRoot = listObjectNumbers.First(i => Regex.IsMatch(dictObjects[i], @"/Type\s*/Pages\b") && !dictParents.ContainsKey(i));
        // The catalog takes the number one above the highest in use, so it is also the last entry
        // of the xref table.
        int iCatalog = listObjectNumbers.Max() + 1;
        dictObjects.Add(iCatalog, string.Format("{0} 0 obj\n<< /Type /Catalog /Pages {1} 0 R >>\nendobj", iCatalog, iRoot));
        listObjectNumbers.Add(iCatalog);

        StringBuilder pdfBuilder = new StringBuilder("%PDF-1.3\n");
        Dictionary<int, int> dictOffsets = new Dictionary<int, int>();
        foreach (int iNumber in listObjectNumbers)
        {
            // The offset is taken before appending, so it points at the object's "N 0 obj" line.
            dictOffsets.Add(iNumber, pdfBuilder.Length);
            pdfBuilder.Append(dictObjects[iNumber]).Append('\n');
        }
        int iXref = pdfBuilder.Length;
        // The table covers numbers 0 through iCatalog; numbers with no object, normally including
        // 0, get a free entry, and each line is 20 bytes with its \r\n ending, as the PDF xref
        // format requires.
        pdfBuilder.AppendFormat("xref\n0 {0}\n", iCatalog + 1);
        for (int i = 0; i <= iCatalog; i++)
        {
            pdfBuilder.Append(dictOffsets.ContainsKey(i) ? string.Format("{0:D10} 00000 n\r\n", dictOffsets[i]) : "0000000000 65535 f\r\n");
        }
        // /Size equals the xref entry count, /Root points at the catalog, and startxref gives the
        // byte offset where "xref" begins.
        pdfBuilder.AppendFormat("trailer\n<< /Size {0} /Root {1} 0 R >>\nstartxref\n{2}\n%%EOF\n", iCatalog + 1, iCatalog, iXref);

        return Encoding.Latin1.GetBytes(pdfBuilder.ToString());
    }
}
