/*
 * Wraps one native ECW renderer pointer and answers queries about the open image: its pixel size,
 * cell size, origin and EPSG code, each read from the renderer's view. LoadFile, in the renderer
 * partial, sets the pointer, and DisposeAdditional closes it and sets it back to null. Every query
 * tests the pointer first and gives false or 0 when no file is open. The bitmap methods all pass
 * through GetScaledBitmap, which clips the region to GetWidth and GetHeight.
 */
using System;
using System.Runtime.InteropServices;

namespace MapSuiteECWX86
{
    public partial class ERDASImage:IDisposable
    {
        /// <summary>
        /// Set only by LoadFile and cleared by DisposeAdditional. GetEPSGCode reads it as a CView*
        /// because the renderer begins with its view.
        /// </summary>
        private unsafe NCS.CRenderer* m_pECWFile;
        /// <summary>
        /// Recorded by LoadFile only after the open succeeds.
        /// </summary>
        private String m_filename;

        public unsafe ERDASImage ()
        {
            // A null pointer means no file is loaded. The getters test it before reading.
            m_pECWFile = null;
        }

        public System.Drawing.Bitmap GetBitmap(int cx, int cy, int width, int height)
        {
            // Source and destination sizes are equal, so the region comes back at its native size,
            // not rescaled.
            return GetScaledBitmap(cx, cy, width, height, width, height);
        }

        public System.Drawing.Bitmap SaveBitmap(String filename, int cx, int cy, int width, int height)
        {
            System.Drawing.Bitmap retBitmap = GetBitmap(cx, cy, width, height);
            if(retBitmap != null)
            {
                // The file is always written as BMP, whatever its extension. The bitmap is still
                // returned, so the caller owns it and must dispose it.
                retBitmap.Save(filename, System.Drawing.Imaging.ImageFormat.Bmp);
            }

            return retBitmap;
        }

        /// <summary>
        /// The width by height region is resampled to destWidth by destHeight before the BMP is
        /// written. For example, 200 by 100 saved at 100 by 50 halves each side. A null result
        /// writes no file.
        /// </summary>
        public System.Drawing.Bitmap SaveScaledBitmap(String filename, int cx, int cy, int width, int height, int destWidth, int destHeight)
        {
            System.Drawing.Bitmap retBitmap = GetScaledBitmap(cx, cy, width, height, destWidth, destHeight);
            if(retBitmap != null)
            {
                retBitmap.Save(filename, System.Drawing.Imaging.ImageFormat.Bmp);
            }

            return retBitmap;
        }

        /// <summary>
        /// U1 marshals the bool as a single byte for native callers.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool HasWorldInfo()
        {
            bool ret = false;
            if (m_pECWFile != null)
                ret = true;

            return ret;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool GetXResolution(double* XResolution)
        {
            bool ret = false;
            // When no file is loaded, the output stays untouched and false is returned.
            if (m_pECWFile != null)
            {
                *XResolution = m_pECWFile->View.CellSizeX;
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Same pattern as GetXResolution, but it reads CellSizeY.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool GetYResolution(double* YResolution)
        {
            bool ret = false;
            if (m_pECWFile != null)
            {
                *YResolution = m_pECWFile->View.CellSizeY;
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Writes the view's OriginX, which GetWorldFile places at index 4 of the world-file
        /// values.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool GetXU(double* XU)
        {
            bool ret = false;
            if (m_pECWFile != null)
            {
                *XU = m_pECWFile->View.OriginX;
                ret = true;
            }

            return ret;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool GetYU(double* YU)
        {
            bool ret = false;
            if (m_pECWFile != null)
            {
                *YU = m_pECWFile->View.OriginY;
                ret = true;
            }

            return ret;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool GetXRotate(double* xRotation)
        {
            bool ret = false;

            return ret;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool GetYRotate(double* yRotation)
        {
            bool ret = false;

            return ret;
        }

        /// <summary>
        /// The full image width in pixels, not the width of the current view; 0 when no file is
        /// loaded.
        /// </summary>
        public unsafe int GetWidth()
        {
            int retVal = 0;

            if(m_pECWFile != null)
            {
                retVal = m_pECWFile->View.Width;
            }

            return retVal;
        }

        public unsafe int GetHeight()
        {
            int retVal = 0;
            if(m_pECWFile != null)
            {
                retVal = m_pECWFile->View.Height;
            }

            return retVal;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsFileLoaded()
        {
            bool retVal = false;
            if(m_pECWFile != null)
            {
                retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// A null pointer casts to a null view, so GetEpsgCode returns 0. For example, projection
        /// NUTM33 with datum WGS84 gives 32633.
        /// </summary>
        public unsafe int GetEPSGCode()
        {
            return EcwNative.GetEpsgCode((NCS.CView*)m_pECWFile);
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Cleanup runs only when disposing is true.
            if(disposing)
            {
                // Close ignores a null renderer and the pointer is reset to null afterwards, so
                // calling Dispose a second time does nothing.
                DisposeAdditional();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


    }
}
