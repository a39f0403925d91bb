/*
 * Reads rectangular regions of a raster held in a native LizardTech image stage and returns them
 * as GDI+ bitmaps, which can also be resized or saved as BMP files. Every public Get and Save
 * method ends in a five-argument GetBitmap overload declared in another part of this partial
 * class. GetScaledBitmap first turns the requested sizes into a level through GetLevel, then
 * resizes the fetched region. The shared state is the stage pointer m_JPEG2000File: IsFileLoaded
 * tests it, and Dispose(true) passes cleanup to DisposeUnManagedResources.
 */
using System;
using System.Drawing;

using System.Drawing.Imaging;
using LizardTech;

namespace MapSuiteMrSIDX64
{
    public partial class JPEG2000Image : IDisposable
    {
        /// <summary>
        /// Native image stage; while it is null, IsFileLoaded reports false.
        /// </summary>
        unsafe LizardTech.LTIImageStage* m_JPEG2000File;
        public unsafe JPEG2000Image()
        {
            m_JPEG2000File = null;
        }

        public System.Drawing.Bitmap GetBitmap(int cx, int cy, int width, int height)
        {
            return GetBitmap(cx, cy, width, height, 1);
        }

        /// <summary>
        /// The bitmap is returned undisposed, so the caller owns it; the file is written in BMP
        /// format whatever extension the name has, and nothing is written when GetBitmap yields
        /// null.
        /// </summary>
        public System.Drawing.Bitmap SaveBitmap(string filename, int cx, int cy, int width, int height)
        {
            System.Drawing.Bitmap bmp = this.GetBitmap(cx, cy, width, height);

            if (bmp != null)
            {
                bmp.Save(filename, ImageFormat.Bmp);
            }

            return bmp;
        }

        public System.Drawing.Bitmap GetScaledBitmap(int cx, int cy, int width, int height, int destWidth, int destHeight)
        {
            System.Drawing.Bitmap theOriginalBitmap = null;

            // Any zero size returns null before the ratios below, which divide by width and
            // height.
            if ((width == 0) || (height == 0) || (destWidth == 0) || (destHeight == 0))
            {
                return null;
            }

            // The working size per axis is the larger of source and destination, capped at 500;
            // for example width 2000 with destWidth 200 gives 2000, then 500.
            int maxWidth;
            if (width < destWidth)
            {
                maxWidth = destWidth;
            }
            else
            {
                maxWidth = width;
            }

            int maxHeight;
            if (height < destHeight)
            {
                maxHeight = destHeight;
            }
            else
            {
                maxHeight = height;
            }

            if (maxWidth >= 500)
                maxWidth = 500;

            if (maxHeight >= 500)
                maxHeight = 500;

            double scaleW = (double)maxWidth / width;
            double scaleH = (double)maxHeight / height;

            double scale;

            // Example: a 2000x1000 source gives scaleW 500/2000 = 0.25 and scaleH 500/1000 = 0.5,
            // so scale is 0.5 and GetLevel returns 0.
            if (scaleW > scaleH)
            {
                scale = scaleW;
            }
            else
            {
                scale = scaleH;
            }

            int level = GetLevel(scale);

            theOriginalBitmap = this.GetBitmap(cx, cy, width, height, level);

            // Forces a full collection and a finalizer pass after the native read and before the
            // resized copy is allocated.
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            System.GC.Collect();
            if (theOriginalBitmap == null)
            {
                return null;
            }

            Size newSize = new Size(destWidth, destHeight);

            // The Bitmap(Image, Size) constructor stretches the region to exactly destWidth by
            // destHeight without keeping the aspect ratio; the intermediate is disposed once
            // copied.
            System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(theOriginalBitmap, newSize);
            theOriginalBitmap.Dispose();

            System.GC.Collect();
            return bmp;
        }

        /// <summary>
        /// Follows the same ownership and BMP rules as SaveBitmap, applied to the resized bitmap.
        /// </summary>
        public System.Drawing.Bitmap SaveScaledBitmap(string filename, int cx, int cy, int width, int height, int destWidth, int destHeight)
        {
            System.Drawing.Bitmap bmp = this.GetScaledBitmap(cx, cy, width, height, destWidth, destHeight);

            if (bmp != null)
            {
                bmp.Save(filename, ImageFormat.Bmp);
            }

            return bmp;
        }

        unsafe public bool SetPassword(string pwd)
        {
            bool result = false;

            return result;
        }

        public int GetMaxLevel()
        {
            int level = 0;

            return level;
        }
        /// <summary>
        /// Returns a value indicating whether the underlying raster file has been loaded.
        /// </summary>
        unsafe public bool IsFileLoaded()
        {
            bool result = false;

            if (this.m_JPEG2000File != null)
            {
                result = true;
            }

            return result;
        }

        unsafe public bool GetXResolution(ref double XResolution)
        {
            bool result = false;

            return result;
        }

        unsafe public bool GetYResolution(ref double YResolution)
        {
            bool result = false;

            return result;
        }

        unsafe public bool GetXU(ref double XU)
        {
            bool result = false;

            return result;
        }

        unsafe public bool GetYU(ref double YU)
        {
            bool result = false;

            return result;
        }

        unsafe public bool GetXRotate(ref double xRotation)
        {
            bool result = false;

            return result;
        }

        unsafe public bool GetYRotate(ref double yRotation)
        {
            bool result = false;

            return result;
        }

        unsafe public bool IsLocked()
        {
            bool result = false;

            return result;
        }

        /// <summary>
        /// Turns a level into a power-of-two factor, e.g. level 3 gives 8.
        /// </summary>
        private double GetScale(int level)
        {
            return Math.Pow(2, level);
        }

        /// <summary>
        /// Converts a centre point (x, y) and a size (w, h) into a top-left rectangle clipped to
        /// GetWidth by GetHeight, then multiplies all four by a factor and writes that factor back
        /// into level. A positive level is lowered by one first, so levels 0 and 1 both give factor
        /// 1, level 3 gives 4, and negative levels give fractions.
        /// </summary>
        private void NormalizeParameter(ref int x, ref int y, ref int w, ref int h, ref double level)
        {
            double scale = 1;
            int ox = x, oy = y, ow = w, oh = h;

            if (level > 0)
                --level;

            scale = Math.Pow(2, level);
            level = scale;

            // Example: centre 50 with width 200 gives x = -50, so w shrinks to 150 and x becomes
            // 0.
            x = ox - ow /2;
            if (x < 0)
            {
                w += x;
                x = 0;
            }

            if (w >= (GetWidth() - x))
                w = GetWidth() - x;

            y = oy - oh/2;
            if (y < 0)
            {
                h += y;
                y = 0;
            }

            if ((h + y) >= GetHeight())
                h = GetHeight() - y;

            // Scaling comes after clipping, so the bounds checks compare unscaled values against
            // GetWidth and GetHeight.
            w = (int)(w * scale);
            h = (int)(h * scale);
            x = (int)(x * scale);
            y = (int)(y * scale);
        }

        /// <summary>
        /// Computes ceil(log2(scale)) + 1: scale 1 gives 1, 0.5 gives 0, 3 gives ceil(1.58) + 1 =
        /// 3.
        /// </summary>
        private int GetLevel(double scale)
        {
           
            return (int)Math.Ceiling(Math.Log10(scale) / Math.Log10(2)) + 1;
        }
        /// <summary>
        /// Only the disposing path releases native resources; with false, nothing happens.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeUnManagedResources();
            }
        }

        /// <summary>
        /// Releases the native resources and takes the object off the finalization queue.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
