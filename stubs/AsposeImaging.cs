// Aspose.Imaging（付费库）的替代实现：只含本程序调用的成员，交给 SixLabors.ImageSharp 完成。
// 调色板由 Wu 量化算法求出，保存为索引色 PNG。
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing.Processors.Quantization;
using System;
using System.IO;

namespace Aspose.Imaging
{
    public class License
    {
        public void SetLicense(Stream stream)
        {
            // 替代实现不接受任何授权文件
            throw new InvalidOperationException("The licence is not accepted.");
        }
    }

    public class Image : IDisposable
    {
        internal Image<Rgba32> Pixels;

        public static Image Load(string filePath)
        {
            return new RasterImage() { Pixels = SixLabors.ImageSharp.Image.Load<Rgba32>(filePath) };
        }

        public void Save(string filePath, ImageOptions.PngOptions options)
        {
            // options.ColorType is never read and the PNG is always palette-indexed with the given
            // colours, whereas Aspose.Imaging writes the colour type set in the options.
            Pixels.SaveAsPng(filePath, new PngEncoder()
            {
                CompressionLevel = (PngCompressionLevel)options.CompressionLevel,
                InterlaceMethod = options.Progressive ? PngInterlaceMode.Adam7 : PngInterlaceMode.None,
                ColorType = PngColorType.Palette,       // PngColorType.IndexedColor
                Quantizer = new PaletteQuantizer(options.Palette.Colors),
            });
        }

        public void Dispose()
        {
            Pixels.Dispose();
        }
    }

    public class RasterImage : Image
    {
    }

    public class ColorPalette
    {
        internal Color[] Colors;
    }

    public static class ColorPaletteHelper
    {
        /// <summary>
        /// 求与图像最接近的iColorCount色调色板
        /// </summary>
        public static ColorPalette GetCloseImagePalette(RasterImage image, int iColorCount)
        {
            WuQuantizer quantizer = new WuQuantizer(new QuantizerOptions() { MaxColors = iColorCount, Dither = null });
            using (IQuantizer<Rgba32> frameQuantizer = quantizer.CreatePixelSpecificQuantizer<Rgba32>(Configuration.Default))
            using (IndexedImageFrame<Rgba32> frame = frameQuantizer.BuildPaletteAndQuantizeFrame(image.Pixels.Frames.RootFrame, image.Pixels.Bounds()))
            {
                return new ColorPalette() { Colors = Array.ConvertAll(frame.Palette.ToArray(), pixel => new Color(pixel)) };
            }
        }
    }
}

namespace Aspose.Imaging.ImageOptions
{
    public class PngOptions
    {
        public int CompressionLevel { get; set; }

        public bool Progressive { get; set; }

        public FileFormats.Png.PngColorType ColorType { get; set; }

        public ColorPalette Palette { get; set; }
    }
}

namespace Aspose.Imaging.FileFormats.Png
{
    public enum PngColorType
    {
        IndexedColor,
    }
}
