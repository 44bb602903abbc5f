/*
 * Checks the Word commands. A CAJ converted to docx or doc must carry the right file signature and
 * three pages, and must survive a round trip back to CAJ and PDF. CWord2Caj must honour page
 * selection on a two-page docx, and GetWordPageCount must print -1 for a missing file.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using System.IO;
using Xunit;

public class WordJobTests
{
    [Theory]
    [InlineData("docx", "PK")]
    [InlineData("doc", "\xD0\xCF\x11\xE0")]
    public void CCaj2Word_writes_a_word_file_of_the_pages(string szExt, string szMagic)
    {
        string szCaj = Samples.MakeInput("caj", out string szDir);
        string szWord = szDir + "/out." + szExt;
        Assert.Equal(0, Samples.Run("CCaj2Word", szCaj, szWord).Code);
        Assert.StartsWith(szMagic, File.ReadAllText(szWord, System.Text.Encoding.Latin1));
        Assert.Equal("page_count: 3\n", Samples.Run("GetWordPageCount", szWord).Output);
        Samples.Run("CWord2Caj", szWord, szDir + "/back.caj");
        Samples.Run("CCaj2Pdf", szDir + "/back.caj", szDir + "/back.pdf");
        Assert.Equal(Samples.Texts, Samples.PdfTexts(szDir + "/back.pdf"));
    }

    [Fact]
    public void CWord2Caj_writes_a_caj_of_the_chosen_pages()
    {
        string szDocx = MakeTwoPageDocx(out string szDir);
        Assert.Equal(0, Samples.Run("CWord2Caj", szDocx, szDir + "/two.caj").Code);
        Assert.Equal("page_count: 2\n", Samples.Run("GetCajPageCount", szDir + "/two.caj").Output);
        // [1] picks only the second page, counting from zero.
        Samples.Run("CWord2Caj", szDocx, szDir + "/second.caj", "[1]");
        Samples.Run("CCaj2Pdf", szDir + "/second.caj", szDir + "/second.pdf");
        Assert.Equal(new[] { Samples.Texts[1] }, Samples.PdfTexts(szDir + "/second.pdf"));
    }

    [Fact]
    public void GetWordPageCount_prints_the_count_or_minus_one()
    {
        string szDocx = MakeTwoPageDocx(out string szDir);
        Assert.Equal("page_count: 2\n", Samples.Run("GetWordPageCount", szDocx).Output);
        Assert.Equal("page_count: -1\n", Samples.Run("GetWordPageCount", szDir + "/missing.docx").Output);
    }

    /// <summary>
    /// 两页的docx：两段文本之间有分页符
    /// </summary>
    private static string MakeTwoPageDocx(out string szDir)
    {
        szDir = Directory.CreateTempSubdirectory("caj2pdf-test-").FullName;
        string szPath = szDir + "/two.docx";
        using (WordprocessingDocument wordDoc = WordprocessingDocument.Create(szPath, WordprocessingDocumentType.Document))
        {
            // The page break comes before the second text in the same run, so that text starts
            // page 2.
            wordDoc.AddMainDocumentPart().Document = new Document(new Body(
                new Paragraph(new Run(new Text(Samples.Texts[0]))),
                new Paragraph(new Run(new Break() { Type = BreakValues.Page }, new Text(Samples.Texts[1])))));
        }
        return szPath;
    }
}
