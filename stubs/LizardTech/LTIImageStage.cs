// Stand-in for the decoding SDK (namespace LizardTech) that the JPEG 2000 and MrSID readers of
// MapSuiteMrSIDX64 call; the SDK cannot be had. JPEG 2000 files (.jp2, .j2k) are decoded for real
// by OpenJpeg.net (NuGet package PdfPig.Filters.Jpx.OpenJpeg), with their georeferencing from a
// world file beside them (.j2w). No served package decodes MrSID, so any other file, .sid
// included, is read as an image that System.Drawing opens (PNG, BMP, TIFF...), with no
// georeferencing.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using OpenJpeg;

namespace LizardTech
{
    /// <summary>
    /// A decoded image in unmanaged memory, from Open to Release: RGB pixels, rows from the top.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct LTIImageStage
    {
        public byte* Pixels;
        public int Width;
        public int Height;
        /// <summary>Non-zero when WorldFile holds the georeferencing.</summary>
        public int HasWorldFile;
        /// <summary>x size, y rotation, x rotation, y size, x, y.</summary>
        public fixed double WorldFile[6];

        /// <summary>
        /// Opens a file from its ANSI path; null when it cannot be opened or decoded.
        /// </summary>
        public static LTIImageStage* Open(sbyte* fileName)
        {
            if (fileName == null)
            {
                return null;
            }

            string path = new string(fileName);
            string extension = Path.GetExtension(path).ToLowerInvariant();
            bool isJpeg2000 = extension == ".jp2" || extension == ".j2k";
            int width, height;
            byte[] rgb;
            try
            {
                rgb = isJpeg2000 ? DecodeJpeg2000(path, extension == ".jp2", out width, out height) : DecodeImage(path, out width, out height);
            }
            catch (Exception)
            {
                return null;
            }
            if (rgb == null)
            {
                return null;
            }

            LTIImageStage* stage = (LTIImageStage*)Marshal.AllocHGlobal(sizeof(LTIImageStage));
            *stage = new LTIImageStage();
            stage->Width = width;
            stage->Height = height;
            stage->Pixels = (byte*)Marshal.AllocHGlobal(rgb.Length);
            Marshal.Copy(rgb, 0, (IntPtr)stage->Pixels, rgb.Length);
            string worldFile = Path.ChangeExtension(path, ".j2w");
            if (isJpeg2000 && File.Exists(worldFile))
            {
                string[] lines = File.ReadAllLines(worldFile);
                for (int i = 0; i < 6; i++)
                {
                    stage->WorldFile[i] = double.Parse(lines[i], CultureInfo.InvariantCulture);
                }
                stage->HasWorldFile = 1;
            }
            return stage;
        }

        /// <summary>
        /// Releases the image; a null stage is ignored.
        /// </summary>
        public static void Release(LTIImageStage* stage)
        {
            if (stage != null)
            {
                Marshal.FreeHGlobal((IntPtr)stage->Pixels);
                Marshal.FreeHGlobal((IntPtr)stage);
            }
        }

        /// <summary>
        /// Reads a scene into rgb, width x height pixels of red, green and blue. The scene's
        /// rectangle is in the coordinates of the image magnified by the given factor, and each
        /// pixel takes the nearest pixel of the image. False when the scene is empty.
        /// </summary>
        public bool ReadScene(int x, int y, int width, int height, double magnification, byte* rgb)
        {
            if (width <= 0 || height <= 0 || magnification <= 0)
            {
                return false;
            }
            for (int row = 0; row < height; row++)
            {
                int sourceRow = Math.Min(Height - 1, Math.Max(0, (int)((y + row + 0.5) / magnification)));
                for (int column = 0; column < width; column++)
                {
                    int sourceColumn = Math.Min(Width - 1, Math.Max(0, (int)((x + column + 0.5) / magnification)));
                    byte* source = Pixels + ((long)sourceRow * Width + sourceColumn) * 3;
                    byte* target = rgb + ((long)row * width + column) * 3;
                    target[0] = source[0];
                    target[1] = source[1];
                    target[2] = source[2];
                }
            }
            return true;
        }

        private static byte[] DecodeJpeg2000(string path, bool isJp2, out int width, out int height)
        {
            width = height = 0;
            using (FileStream stream = File.OpenRead(path))
            {
                CompressionInfo codec = new CompressionInfo(true, isJp2 ? CodecFormat.Jpeg2P : CodecFormat.Jpeg2K);
                CIO cio = codec.OpenCIO(stream, true);
                JPXImage image;
                if (!codec.SetupDecoder(cio, new DecompressionParameters()) || !codec.ReadHeader(out image) || !codec.Decode(image))
                {
                    return null;
                }

                width = image.Width;
                height = image.Height;
                byte[] rgb = new byte[width * height * 3];
                for (int band = 0; band < 3; band++)
                {
                    // A grey image gives its one component to all three bands.
                    var component = image.Components[Math.Min(band, image.Components.Length - 1)];
                    for (int i = 0; i < width * height; i++)
                    {
                        int value = component.Data[i];
                        rgb[i * 3 + band] = (byte)(component.Prec > 8 ? value >> (component.Prec - 8) : value << (8 - component.Prec));
                    }
                }
                return rgb;
            }
        }

        private static byte[] DecodeImage(string path, out int width, out int height)
        {
            using (Bitmap bitmap = new Bitmap(path))
            {
                width = bitmap.Width;
                height = bitmap.Height;
                byte[] rgb = new byte[width * height * 3];
                BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                byte[] line = new byte[width * 3];
                for (int row = 0; row < height; row++)
                {
                    Marshal.Copy(data.Scan0 + row * data.Stride, line, 0, line.Length);
                    // The bitmap keeps each pixel as blue, green, red.
                    for (int i = 0; i < line.Length; i += 3)
                    {
                        rgb[row * line.Length + i] = line[i + 2];
                        rgb[row * line.Length + i + 1] = line[i + 1];
                        rgb[row * line.Length + i + 2] = line[i];
                    }
                }
                bitmap.UnlockBits(data);
                return rgb;
            }
        }
    }
}
