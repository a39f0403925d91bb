using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace MapSuiteECWX64
{
    public partial class ERDASImage : IDisposable
    {
        unsafe public ERDASImage()
        {
            m_pECWFile = null;
        }
        /// <summary>
        /// Pointer to the native renderer; null means no file is open, and IsFileLoaded and
        /// HasWorldInfo test only this.
        /// </summary>
        unsafe private NCS.CRenderer* m_pECWFile;
        private string m_filename;
        
        /// <summary>
        /// Gets the bitmap for the sepecified cropped area(cx, cy, width, height).
        /// </summary>
        public System.Drawing.Bitmap GetBitmap(int cx, int cy, int width, int height)
        {
            // Passing width and height as the destination size gives a 1:1 crop with no scaling.
            return GetScaledBitmap(cx, cy, width, height, width, height);
        }

        /// <summary>
        /// Gets the bitmap for the sepecified cropped area(cx, cy, width, height) and saves it on a file specified with filename.
        /// </summary>
        public Bitmap SaveBitmap(string filename, int cx, int cy, int width, int height)
        {
            System.Drawing.Bitmap bm = GetBitmap(cx, cy, width, height);
            // A null result writes no file and is passed back as null.
            if (bm != null)
            {
                bm.Save(filename, ImageFormat.Bmp);
            }
            // The caller receives the bitmap even after saving and is responsible for disposing
            // it.
            return bm;
        }

        /// <summary>
        /// Gets the bitmap for the sepecified cropped area(cx, cy, width, height) and saves it on a file specified with filename with desired dimensions.
        /// </summary>
        public Bitmap SaveScaledBitmap(string filename, int cx, int cy, int width, int height, int destWidth, int destHeight)
        {
            System.Drawing.Bitmap bm = GetScaledBitmap(cx, cy, width, height, destWidth, destHeight);
            if (bm != null)
            {
                bm.Save(filename, ImageFormat.Bmp);
            }
            return bm;
        }

       unsafe public bool HasWorldInfo()
        {
            bool ret = false;
            
            if( m_pECWFile != null)
            {
                ret = true;
                
            }

            return ret;
        }

        unsafe public bool GetXRotate(double * xRotation)
        {
            bool ret = false;


            return ret;
        }

        unsafe public bool GetYRotate(double* yRotation)
        {
            bool ret = false;


            return ret;
        }

        unsafe public bool IsFileLoaded()
        {
            return m_pECWFile != null;
        }

        unsafe public int GetEPSGCode()
        {
            return EcwNative.GetEpsgCode((NCS.CView*)m_pECWFile);
        }

        protected virtual void Dispose(bool disposing)
        {
            // CloseFile runs only on an explicit Dispose; a call with disposing false releases
            // nothing.
            if (disposing)
            {
                // dispose managed stuff
                CloseFile();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // you need following line if you inherit from this class and override disposing
            System.GC.SuppressFinalize(this);
        }
    }
}
