using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using LizardTech;

namespace MapSuiteMrSIDX64
{
    internal static class MrSIDNative
    {
        public static unsafe ulong strlen(sbyte* str)
        {
            ulong length = 0;
            while (str[length] != 0)
            {
                length++;
            }

            return length;
        }

        /// <summary>
        /// Allocates size bytes of unmanaged memory; free frees them.
        /// </summary>
        public static unsafe void* malloc(ulong size)
        {
            return Marshal.AllocHGlobal((IntPtr)(long)size).ToPointer();
        }

        public static unsafe void free(void* memory)
        {
            Marshal.FreeHGlobal((IntPtr)memory);
        }

        /// <summary>
        /// Copies src, with its terminating null, into dest of size bytes. Returns 0, or ERANGE (34)
        /// with an empty dest when src does not fit.
        /// </summary>
        public static unsafe int strcpy_s(sbyte* dest, ulong size, sbyte* src)
        {
            ulong length = strlen(src);
            if (length >= size)
            {
                if (size > 0)
                {
                    dest[0] = 0;
                }
                return 34;
            }

            for (ulong i = 0; i <= length; i++)
            {
                dest[i] = src[i];
            }
            return 0;
        }

        /// <summary>
        /// Reads the stage's scene, a rectangle of the image magnified by factor, into a 24-bit
        /// RGB bitmap of width by height; null when the scene is empty.
        /// </summary>
        public static unsafe Bitmap GetSceneBitmap(LTIImageStage* stage, int x, int y, int width, int height, double factor)
        {
            if (width <= 0 || height <= 0)
            {
                return null;
            }

            byte[] rgb = new byte[width * height * 3];
            fixed (byte* buffer = rgb)
            {
                stage->ReadScene(x, y, width, height, factor, buffer);
            }

            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            for (int row = 0; row < height; row++)
            {
                byte* line = (byte*)data.Scan0 + row * data.Stride;
                // The bitmap keeps each pixel as blue, green, red.
                for (int i = 0; i < width * 3; i += 3)
                {
                    line[i] = rgb[row * width * 3 + i + 2];
                    line[i + 1] = rgb[row * width * 3 + i + 1];
                    line[i + 2] = rgb[row * width * 3 + i];
                }
            }
            bitmap.UnlockBits(data);
            return bitmap;
        }
    }
}
