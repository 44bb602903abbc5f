/*
 * Drives the PDF, CAJ and text commands through Samples.Run and compares page texts, exit codes
 * and printed counts with what the generated inputs hold. Two tests call Utils.Caj2Pdf directly to
 * check the raw PDF it writes: one checks that its cross-reference table points at each object,
 * and the other that a KDH input comes out as the source PDF cut after its last %%EOF.
 */
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

public class PdfJobTests
{
    [Theory]
    [InlineData("caj")]
    [InlineData("caj-without-root-pages")]
    [InlineData("kdh")]
    [InlineData("pdf")]
    public void CCaj2Pdf_writes_every_page_of_each_kind(string szKind)
    {
        string szCaj = Samples.MakeInput(szKind, out string szDir);
        Assert.Equal(0, Samples.Run("CCaj2Pdf", szCaj, szDir + "/out.pdf").Code);
        Assert.Equal(Samples.Texts, Samples.PdfTexts(szDir + "/out.pdf"));
    }

    [Fact]
    public void CCaj2Pdf_writes_only_the_chosen_pages()
    {
        string szCaj = Samples.MakeInput("caj", out string szDir);
        // [0,2] is zero-based, so it selects the first and third pages.
        Samples.Run("CCaj2Pdf", szCaj, szDir + "/out.pdf", "[0,2]");
        Assert.Equal(new[] { Samples.Texts[0], Samples.Texts[2] }, Samples.PdfTexts(szDir + "/out.pdf"));
    }

    [Fact]
    public void Caj2Pdf_writes_an_xref_that_points_at_each_object()
    {
        string szCaj = Samples.MakeInput("caj-without-root-pages", out string szDir);
        Assert.True(Utils.Caj2Pdf(szCaj, szDir + "/raw.pdf"));
        string szPdf = Encoding.Latin1.GetString(File.ReadAllBytes(szDir + "/raw.pdf"));
        // startxref gives a byte offset; since Latin1 maps one char per byte, that offset is also
        // the string index.
        string szXref = szPdf.Substring(int.Parse(Regex.Match(szPdf, @"startxref\s+(\d+)\s+%%EOF").Groups[1].Value));
        Assert.StartsWith("xref\n0 ", szXref);
        MatchCollection entries = Regex.Matches(szXref, @"(\d{10}) \d{5} ([nf])\r\n");
        // The trailing space keeps /Size 1 from matching /Size 12.
        Assert.Contains("/Size " + entries.Count + " ", szXref);
        for (int i = 0; i < entries.Count; i++)
        {
            if (entries[i].Groups[2].Value == "n")
            {
                // Entry i must point at the text i 0 obj, which holds because the section starts
                // at object 0.
                Assert.StartsWith(i + " 0 obj", szPdf.Substring(int.Parse(entries[i].Groups[1].Value)));
            }
        }
    }

    [Fact]
    public void Caj2Pdf_keeps_a_kdh_file_up_to_its_last_EOF()
    {
        string szCaj = Samples.MakeInput("kdh", out string szDir);
        Assert.True(Utils.Caj2Pdf(szCaj, szDir + "/raw.pdf"));
        string szSource = File.ReadAllText(szDir + "/source.pdf", Encoding.Latin1);
        // 5 is the length of %%EOF; the four zero bytes that MakeInput appends after the encoded
        // data must not reach the output.
        Assert.Equal(szSource.Substring(0, szSource.LastIndexOf("%%EOF") + 5), File.ReadAllText(szDir + "/raw.pdf", Encoding.Latin1));
    }

    [Fact]
    public void CPdf2Caj_writes_a_caj_that_CCaj2Pdf_reads_back()
    {
        string szPdf = Samples.MakeInput("pdf", out string szDir);
        Assert.Equal(0, Samples.Run("CPdf2Caj", szPdf, szDir + "/out.caj", "[1]").Code);
        Samples.Run("CCaj2Pdf", szDir + "/out.caj", szDir + "/back.pdf");
        Assert.Equal(new[] { Samples.Texts[1] }, Samples.PdfTexts(szDir + "/back.pdf"));
    }

    [Fact]
    public void CCaj2Txt_writes_the_text_of_the_pages()
    {
        string szCaj = Samples.MakeInput("caj", out string szDir);
        Assert.Equal(0, Samples.Run("CCaj2Txt", szCaj, szDir + "/out.txt").Code);
        Assert.Equal(string.Join("\n", Samples.Texts) + "\n", File.ReadAllText(szDir + "/out.txt", Encoding.UTF8));
    }

    [Theory]
    [InlineData("caj", 3)]
    [InlineData("hn", 7)]
    [InlineData("kdh", 3)]
    [InlineData("pdf", 3)]
    [InlineData("text", -1)]
    public void GetCajPageCount_reads_the_count_of_each_kind(string szKind, int iPageCount)
    {
        string szCaj = Samples.MakeInput(szKind, out string szDir);
        // The expected counts are 3 for the three-page inputs, 7 from the hn header field, and -1
        // for plain text.
        Assert.Equal("page_count: " + iPageCount + "\n", Samples.Run("GetCajPageCount", szCaj).Output);
    }

    [Fact]
    public void GetPdfPageCount_prints_the_count_or_minus_one()
    {
        string szPdf = Samples.MakeInput("pdf", out string szDir);
        Assert.Equal("page_count: 3\n", Samples.Run("GetPdfPageCount", szPdf).Output);
        Assert.Equal("page_count: -1\n", Samples.Run("GetPdfPageCount", szDir + "/missing.pdf").Output);
    }

    [Fact]
    public void A_conversion_that_cannot_read_its_input_ends_with_exit_code_1()
    {
        string szCaj = Samples.MakeInput("hn", out string szDir);
        var missing = Samples.Run("CCaj2Pdf", szDir + "/missing.caj", szDir + "/out.pdf");
        Assert.Equal(1, missing.Code);
        Assert.Contains("missing.caj", missing.Error);
        // The hn input holds no page data, so the conversion fails and out.pdf must not exist
        // afterward.
        Assert.Equal(1, Samples.Run("CCaj2Pdf", szCaj, szDir + "/out.pdf").Code);
        Assert.False(File.Exists(szDir + "/out.pdf"));
    }
}
