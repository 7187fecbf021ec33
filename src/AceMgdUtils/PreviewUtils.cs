/*
 * Takes the thumbnail that a DWG file stores and draws it, centred and scaled to fit, on a
 * background of the requested size. The result is either written to an image file or returned as a
 * WPF BitmapSource. Both public methods go through DrawPreview. DrawPreview gets the raw image
 * from ReadThumbnail, which walks the file's preview section and returns the first PNG or BMP
 * entry. A BMP entry is passed through BmpFile so that GDI+ can load it. A missing file, a bad
 * section or no usable image gives false or null. Size and colour arrive boxed as ValueType and
 * are unboxed, so a value of another type throws InvalidCastException.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;

namespace AceMgdUtils
{
    /// <summary>
    /// SavePreviewImage writes JPEG for Jpeg and for any value other than kPNG, kBMP and kTIF.
    /// </summary>
    public enum ImageFormatType
    {
        Jpeg,
        kPNG,
        kBMP,
        kTIF
    }

    public partial class PreviewUtils
    {
        // the sentinel that opens a DWG file's preview section
        private static readonly byte[] _previewSentinel = { 0x1F, 0x25, 0x6D, 0x07, 0xD4, 0x36, 0x28, 0x28, 0x9D, 0x57, 0xCA, 0x3F, 0x9D, 0x44, 0x10, 0x2B };
        /// <summary>
        /// The codes that mark preview entries holding an image. ReadThumbnail skips entries with
        /// any other code.
        /// </summary>
        private const byte _bmpCode = 2;
        private const byte _pngCode = 6;

        /// <summary>Saves the thumbnail that a DWG file holds, drawn at the size on the background, in the format.</summary>
        public static bool SavePreviewImage(string dwgFile, string imageFile, ValueType size, ImageFormatType imgType, ValueType backgroundColor)
        {
            // The using statement disposes the drawn bitmap once it has been saved.
            using (Bitmap preview = DrawPreview(dwgFile, (Size)size, (Color)backgroundColor))
            {
                if (preview == null)
                {
                    return false;
                }
                ImageFormat format = imgType == ImageFormatType.kPNG ? ImageFormat.Png
                    : imgType == ImageFormatType.kBMP ? ImageFormat.Bmp
                    : imgType == ImageFormatType.kTIF ? ImageFormat.Tiff
                    : ImageFormat.Jpeg;
                preview.Save(imageFile, format);
                return true;
            }
        }

        public static BitmapSource GetPreviewBitmapSource(string dwgFile, ValueType size, ValueType backgroundColor)
        {
            using (Bitmap preview = DrawPreview(dwgFile, (Size)size, (Color)backgroundColor))
            {
                if (preview == null)
                {
                    return null;
                }
                using (MemoryStream stream = new MemoryStream())
                {
                    // The bitmap is re-encoded as PNG. BitmapCacheOption.OnLoad decodes all the
                    // pixels while the stream is still open; without it the returned frame would
                    // depend on a stream that the using block has already disposed.
                    preview.Save(stream, ImageFormat.Png);
                    stream.Position = 0;
                    return BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                }
            }
        }

        private static Bitmap DrawPreview(string dwgFile, Size size, Color backgroundColor)
        {
            byte[] thumbnail = ReadThumbnail(dwgFile);
            if (thumbnail == null)
            {
                return null;
            }
            using (MemoryStream stream = new MemoryStream(thumbnail))
            using (Image image = Image.FromStream(stream))
            {
                // The caller owns and disposes this bitmap. A width or height of zero makes the
                // Bitmap constructor throw ArgumentException.
                Bitmap preview = new Bitmap(size.Width, size.Height);
                using (Graphics graphics = Graphics.FromImage(preview))
                {
                    graphics.Clear(backgroundColor);
                    // The smaller ratio keeps the aspect ratio and fits the whole image, enlarging
                    // it if needed. For example, a 180x120 thumbnail in a 90x90 box gives scale
                    // 0.5, so it is drawn at 90x60 at (0,15).
                    float scale = Math.Min((float)size.Width / image.Width, (float)size.Height / image.Height);
                    int width = (int)(image.Width * scale);
                    int height = (int)(image.Height * scale);
                    graphics.DrawImage(image, (size.Width - width) / 2, (size.Height - height) / 2, width, height);
                }
                return preview;
            }
        }

        // The preview section, at the address that the file header holds at 0x0D: the sentinel, its size, the count of
        // images, then for each its code, start and size. A BMP image is a DIB without its file header.
        private static byte[] ReadThumbnail(string dwgFile)
        {
            if (!File.Exists(dwgFile))
            {
                return null;
            }
            byte[] dwg = File.ReadAllBytes(dwgFile);
            // 0x11 (17) bytes are needed to read the 4-byte section address at offsets 13 to 16.
            if (dwg.Length < 0x11)
            {
                return null;
            }
            int section = BitConverter.ToInt32(dwg, 0x0D);
            // The 21 bytes are the 16-byte sentinel, the 4-byte section size and the 1-byte image
            // count. The section must also start with the sentinel.
            if (section < 0 || section + 21 > dwg.Length || !dwg.Skip(section).Take(16).SequenceEqual(_previewSentinel))
            {
                return null;
            }
            // The count is a single byte, so there are at most 255 entries.
            int count = dwg[section + 20];
            // Each entry is 9 bytes: a code byte, then a 4-byte start and a 4-byte length. The
            // loop also stops when an entry would run past the end of the file.
            for (int i = 0, entry = section + 21; i < count && entry + 9 <= dwg.Length; i++, entry += 9)
            {
                byte code = dwg[entry];
                int start = BitConverter.ToInt32(dwg, entry + 1);
                int length = BitConverter.ToInt32(dwg, entry + 5);
                // Non-image codes and extents outside the file are skipped, so the first valid PNG
                // or BMP entry in table order is used.
                if ((code != _bmpCode && code != _pngCode) || start < 0 || length <= 0 || start + length > dwg.Length)
                {
                    continue;
                }
                byte[] image = new byte[length];
                Array.Copy(dwg, start, image, 0, length);
                return code == _pngCode ? image : BmpFile(image);
            }
            return null;
        }

        private static byte[] BmpFile(byte[] dib)
        {
            int headerSize = BitConverter.ToInt32(dib, 0);
            int bitCount = BitConverter.ToInt16(dib, 14);
            int colorsUsed = BitConverter.ToInt32(dib, 32);
            // The palette has 4 bytes per colour: colorsUsed colours when that is set, otherwise
            // 2^bitCount for 8 bits or fewer, otherwise none. For example, an 8-bit DIB with a
            // 40-byte header and colorsUsed 0 gets 1024 palette bytes, so the pixel offset is
            // 14+40+1024 = 1078. A DIB shorter than 36 bytes makes these reads throw.
            int paletteSize = 4 * (colorsUsed != 0 ? colorsUsed : bitCount <= 8 ? 1 << bitCount : 0);
            byte[] bmp = new byte[14 + dib.Length];
            bmp[0] = (byte)'B';
            bmp[1] = (byte)'M';
            // The 14-byte file header holds 'BM', the total file size at offset 2 and the
            // pixel-data offset at offset 10. Bytes 6 to 9 stay zero.
            BitConverter.GetBytes(bmp.Length).CopyTo(bmp, 2);
            BitConverter.GetBytes(14 + headerSize + paletteSize).CopyTo(bmp, 10);
            dib.CopyTo(bmp, 14);
            return bmp;
        }
    }
}
