/*
 * Runs the image commands in-process through Samples.Run on generated three-page input and checks
 * the files they write. The checks cover page proportions, a white background, a dark text row,
 * the PNG palette, page selection by file name, stitched-image sizes against one rendered page,
 * and failure on unreadable input.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

public class ImageJobTests
{
    [Theory]
    [InlineData("jpg")]
    [InlineData("png")]
    [InlineData("bmp")]
    public void CCaj2Image_writes_each_page_as_printed(string szExt)
    {
        string szCaj = Samples.MakeInput("caj", out string szDir);
        // Output files take the given path's last name plus a one-based page number, so the three
        // sample pages give pages/pages_1 to pages_3.
        Assert.Equal(0, Samples.Run("CCaj2Image", szCaj, szDir + "/pages", szExt, "50").Code);
        for (int i = 1; i <= 3; i++)
        {
            using (Bitmap page = new Bitmap(szDir + "/pages/pages_" + i + "." + szExt))
            {
                Assert.InRange(page.Height / (double)page.Width, 1.40, 1.43);      // A4
                Assert.True(page.GetPixel(5, 5).GetBrightness() > 0.95);           // 白纸
                Assert.Contains(Enumerable.Range(0, page.Width), x => page.GetPixel(x, 120).GetBrightness() < 0.3);     // 文字所在行
            }
        }
        if (szExt == "png")
        {
            // 索引色PNG：IHDR的颜色类型为3，调色板至多32色
            byte[] arrPng = File.ReadAllBytes(szDir + "/pages/pages_1.png");
            int iPalette = System.Text.Encoding.Latin1.GetString(arrPng).IndexOf("PLTE");
            // Byte 25 is the colour type: 8 signature bytes, 4 length bytes, the IHDR tag, width
            // and height at 4 bytes each, then bit depth at 24.
            Assert.Equal(3, arrPng[25]);
            // The two bytes before the tag are the low half of the big-endian chunk length; at 3
            // bytes per entry, a length of 96 gives 32 colours.
            Assert.InRange((arrPng[iPalette - 2] * 256 + arrPng[iPalette - 1]) / 3, 2, 32);
        }
    }

    [Fact]
    public void CCaj2Image_writes_only_the_chosen_pages()
    {
        string szCaj = Samples.MakeInput("caj", out string szDir);
        // The selection [1] is zero-based, yet the single file written keeps the page's one-based
        // number 2.
        Samples.Run("CCaj2Image", szCaj, szDir + "/pages", "png", "50", "[1]");
        Assert.Equal(new[] { "pages_2.png" }, Directory.GetFiles(szDir + "/pages").Select(Path.GetFileName));
    }

    [Fact]
    public void CCaj2LongImage_stitches_pages_under_or_beside_each_other()
    {
        string szCaj = Samples.MakeInput("caj", out string szDir);
        Samples.Run("CCaj2Image", szCaj, szDir + "/pages", "jpg", "90");
        Size page = Image.FromFile(szDir + "/pages/pages_1.jpg").Size;

        // Mode 0 with 2 pages per image stacks pages vertically: three pages give long_1 two pages
        // tall and long_2 one page.
        Assert.Equal(0, Samples.Run("CCaj2LongImage", szCaj, szDir + "/long", "png", "0", "2", "60").Code);
        Assert.Equal(new Size(page.Width, 2 * page.Height), Image.FromFile(szDir + "/long/long_1.png").Size);
        Assert.Equal(page, Image.FromFile(szDir + "/long/long_2.png").Size);
        Samples.Run("CCaj2LongImage", szCaj, szDir + "/wide", "jpg", "1", "0", "90", "[0,2]");
        Assert.Equal(new[] { "wide_1.jpg" }, Directory.GetFiles(szDir + "/wide").Select(Path.GetFileName));
        Assert.Equal(new Size(2 * page.Width, page.Height), Image.FromFile(szDir + "/wide/wide_1.jpg").Size);
    }

    [Fact]
    public void An_unreadable_caj_gives_exit_code_1_and_no_images()
    {
        string szCaj = Samples.MakeInput("hn", out string szDir);
        var result = Samples.Run("CCaj2Image", szCaj, szDir + "/pages", "jpg", "80");
        Assert.Equal(1, result.Code);
        Assert.NotEmpty(result.Error);
        Assert.Empty(Directory.GetFiles(szDir + "/pages"));
    }
}
