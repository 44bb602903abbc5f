// Spire.Doc（付费库）的替代实现：只含本程序调用的成员。
// 转换交给 LibreOffice（soffice --headless --convert-to），每次调用使用独立的配置目录并限时等待。
using PdfSharpCore.Pdf.IO;
using Spire.Pdf;
using System;
using System.Diagnostics;
using System.IO;

namespace Spire.Doc
{
    public enum FileFormat
    {
        Doc,
        Docx,
    }

    public class ToPdfParameterList
    {
        public bool IsEmbeddedAllFonts { get; set; }
    }

    public class Document : IDisposable
    {
        private byte[] m_data;

        public Document(string filePath)
        {
            m_data = File.ReadAllBytes(filePath);
        }

        public Document(Stream stream)
        {
            m_data = StreamHelper.ReadAll(stream);
        }

        /// <summary>
        /// 页数：LibreOffice排版成PDF后的页数
        /// </summary>
        public int PageCount
        {
            // Each read runs a full LibreOffice conversion to PDF and counts its pages, so the
            // count follows LibreOffice's layout rather than Spire.Doc's own.
            get
            {
                using (PdfSharpCore.Pdf.PdfDocument pdfDoc = PdfReader.Open(new MemoryStream(Convert("pdf")), PdfDocumentOpenMode.Import))
                {
                    return pdfDoc.PageCount;
                }
            }
        }

        /// <summary>
        /// paramList is ignored, so IsEmbeddedAllFonts has no effect here, unlike Spire.Doc, which
        /// honours it when writing the PDF.
        /// </summary>
        public void SaveToStream(Stream stream, ToPdfParameterList paramList)
        {
            stream.Write(Convert("pdf"));
        }

        public void SaveToFile(string filePath, FileFormat fileFormat)
        {
            File.WriteAllBytes(filePath, Convert(fileFormat == FileFormat.Doc ? "doc" : "docx"));
        }

        public void Dispose()
        {
            m_data = null;
        }

        /// <summary>
        /// 用LibreOffice把文档转换为szFormat(pdf/doc/docx)格式
        /// </summary>
        internal byte[] Convert(string szFormat)
        {
            string szDir = Directory.CreateTempSubdirectory("spire-doc-").FullName;
            try
            {
                string szInputPath = Path.Combine(szDir, "document");
                File.WriteAllBytes(szInputPath, m_data);
                ProcessStartInfo startInfo = new ProcessStartInfo("soffice", new string[]
                {
                    "-env:UserInstallation=file://" + Path.Combine(szDir, "profile"), "--headless",
                    "--convert-to", szFormat, "--outdir", Path.Combine(szDir, "out"), szInputPath
                });
                startInfo.RedirectStandardOutput = true;
                startInfo.RedirectStandardError = true;
                using (Process process = Process.Start(startInfo))
                {
                    var output = process.StandardOutput.ReadToEndAsync();
                    var error = process.StandardError.ReadToEndAsync();
                    if (!process.WaitForExit(120000))
                    {
                        process.Kill(true);
                        throw new TimeoutException("LibreOffice did not finish the conversion to " + szFormat);
                    }
                    string szOutputPath = Path.Combine(szDir, "out", "document." + szFormat);
                    if (!File.Exists(szOutputPath))
                    {
                        throw new IOException("LibreOffice could not convert the document to " + szFormat + ": " + output.Result + error.Result);
                    }
                    return File.ReadAllBytes(szOutputPath);
                }
            }
            finally
            {
                Directory.Delete(szDir, true);
            }
        }
    }
}

namespace Spire.Doc.License
{
    public static class LicenseProvider
    {
        public static void SetLicenseKey(string key)
        {
            // 替代实现不接受任何密钥，不启用任何授权
        }
    }
}
