/*
 * Checks the OFD and drawing helpers. CCaj2Ofd output is read back through SpireUtils for its page
 * count and, by way of a PDF, its page texts. CreatePdfFromText must flow a long text across pages
 * without losing or reordering words, and CreatePdfFromImages must size each page to its image
 * plus a margin.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

public class OfdAndDrawingTests
{
    [Fact]
    public void CCaj2Ofd_writes_an_ofd_that_SpireUtils_reads_back()
    {
        string szCaj = Samples.MakeInput("caj", out string szDir);
        Assert.Equal(0, Samples.Run("CCaj2Ofd", szCaj, szDir + "/out.ofd").Code);
        Assert.Equal(3, SpireUtils.GetOfdFilePageCount(szDir + "/out.ofd"));
        SpireUtils.PdfSaveToFile(SpireUtils.CreatePdfFromOfdFile(szDir + "/out.ofd"), szDir + "/back.pdf");
        Assert.Equal(Samples.Texts, Samples.PdfTexts(szDir + "/back.pdf"));
    }

    [Fact]
    public void CreatePdfFromText_goes_on_to_new_pages_with_all_the_text()
    {
        string szDir = Directory.CreateTempSubdirectory("caj2pdf-test-").FullName;
        // A thousand numbered words overflow one page; comparing PdfPig's words in order shows
        // that none were dropped, split or repeated.
        string[] words = Enumerable.Range(1, 1000).Select(i => "word" + i).ToArray();
        SpireUtils.PdfSaveToFile(SpireUtils.CreatePdfFromText(string.Join(" ", words)), szDir + "/text.pdf");
        using (UglyToad.PdfPig.PdfDocument pdfDoc = UglyToad.PdfPig.PdfDocument.Open(szDir + "/text.pdf"))
        {
            Assert.InRange(pdfDoc.NumberOfPages, 2, 10);
            Assert.Equal(words, pdfDoc.GetPages().SelectMany(page => page.GetWords()).Select(word => word.Text));
        }
    }

    [Fact]
    public void CreatePdfFromImages_puts_each_image_on_a_page_of_its_size_plus_margins()
    {
        string szDir = Directory.CreateTempSubdirectory("caj2pdf-test-").FullName;
        List<string> imagePaths = new List<string>();
        foreach (Size size in new[] { new Size(200, 100), new Size(300, 400) })
        {
            using (Bitmap bitmap = new Bitmap(size.Width, size.Height))
            {
                bitmap.Save(szDir + "/" + size.Width + ".png");
            }
            imagePaths.Add(szDir + "/" + size.Width + ".png");
        }
        SpireUtils.PdfSaveToFile(SpireUtils.CreatePdfFromImages(imagePaths), szDir + "/images.pdf");
        using (UglyToad.PdfPig.PdfDocument pdfDoc = UglyToad.PdfPig.PdfDocument.Open(szDir + "/images.pdf"))
        {
            // A 200 by 100 image gives a 220 by 120 page with the image at (10, 10), so there are
            // 10 points of margin on each side and one point per pixel.
            Assert.Equal(new[] { (220.0, 120.0), (320.0, 420.0) }, pdfDoc.GetPages().Select(page => (page.Width, page.Height)));
            Assert.Equal(new[] { (10.0, 10.0, 200.0, 100.0), (10.0, 10.0, 300.0, 400.0) }, pdfDoc.GetPages()
                .Select(page => page.GetImages().Single().BoundingBox).Select(b => (b.Left, b.Bottom, b.Width, b.Height)));
        }
    }
}
