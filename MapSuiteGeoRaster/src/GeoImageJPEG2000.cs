/*
 * Adapts a JPEG2000Image to the _GeoImage contract by forwarding every call to one instance
 * created in the constructor. After LoadFile opens a file, the bitmap calls read pixel regions,
 * and the size and world-file getters describe the raster. Unlike a constant-answer adapter, the
 * password, lock and level queries are delegated too. The resolution, rotation and GetXU/GetYU
 * getters hand a ref argument to JPEG2000Image and return its bool.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using MapSuiteMrSIDX64;

namespace MapSuiteGeoRaster
{
    internal class GeoImageJPEG2000 : _GeoImage
    {
        /// <summary>
        /// Assigned once in the constructor. All methods forward to it, and none replaces it.
        /// </summary>
        private JPEG2000Image m_JPEG2000;

        public GeoImageJPEG2000() :
            base()
        {
            m_JPEG2000 = new JPEG2000Image();
        }

        public override Bitmap GetBitmap(int cx, int cy, int width, int height)
        {
            return m_JPEG2000.GetBitmap(cx, cy, width, height);
        }

        /// <summary>
        /// The filename and region go on unchanged. The file write and the returned bitmap both
        /// come from JPEG2000Image.
        /// </summary>
        public override Bitmap SaveBitmap(string filename, int cx, int cy, int width, int height)
        {
            return m_JPEG2000.SaveBitmap(filename, cx, cy, width, height);
        }

        /// <summary>
        /// The source region and the destination size are forwarded together. The scaled bitmap is
        /// built by JPEG2000Image.
        /// </summary>
        public override Bitmap GetScaledBitmap(int cx, int cy, int width, int height, int destWidth, int destHeight)
        {
            return m_JPEG2000.GetScaledBitmap(cx, cy, width, height, destWidth, destHeight);
        }

        public override Bitmap SaveScaledBitmap(string filename, int cx, int cy, int width, int height, int destWidth, int destHeight)
        {
            return m_JPEG2000.SaveScaledBitmap(filename, cx, cy, width, height, destWidth, destHeight);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool LoadFile(string filename)
        {
            return m_JPEG2000.LoadFile(filename);
        }

        /// <summary>
        /// The password is handed to JPEG2000Image, and its result is returned instead of a
        /// constant.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool SetPassword(string pwd)
        {
            return m_JPEG2000.SetPassword(pwd);
        }

        /// <summary>
        /// The lock state comes from JPEG2000Image, not from a fixed value.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool IsLocked()
        {
            return m_JPEG2000.IsLocked();
        }

        public override int GetWidth()
        {
            return m_JPEG2000.GetWidth();
        }

        public override int GetHeight()
        {
            return m_JPEG2000.GetHeight();
        }

        public override float[] GetWorldFile()
        {
            return m_JPEG2000.GetWorldFile();
        }

        /// <summary>
        /// The level count comes from JPEG2000Image rather than a fixed 1.
        /// </summary>
        public override int GetMaxLevel()
        {
            return m_JPEG2000.GetMaxLevel();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool IsFileLoaded()
        {
            return m_JPEG2000.IsFileLoaded();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool HasWorldInfo()
        {
            return m_JPEG2000.HasWorldInfo();
        }


        /// <summary>
        /// The caller's variable is passed by ref, and the bool result is whatever JPEG2000Image
        /// returns for the X resolution.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool GetXResolution(ref double XResolution)
        {
            return m_JPEG2000.GetXResolution(ref XResolution);
        }

        /// <summary>
        /// Same ref pattern as GetXResolution, for the Y axis.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool GetYResolution(ref double YResolution)
        {
            return m_JPEG2000.GetYResolution(ref YResolution);
        }


        /// <summary>
        /// Follows the resolution getters: the value travels through the ref argument, and the bool
        /// comes from JPEG2000Image.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool GetXU(ref double XU)
        {
            return m_JPEG2000.GetXU(ref XU);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool GetYU(ref double YU)
        {
            return m_JPEG2000.GetYU(ref YU);
        }

        /// <summary>
        /// Rotation terms use the same ref-and-bool pattern, with the value supplied by
        /// JPEG2000Image.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool GetXRotate(ref double xRotation)
        {
            return m_JPEG2000.GetXRotate(ref xRotation);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool GetYRotate(ref double yRotation)
        {
            return m_JPEG2000.GetYRotate(ref yRotation);
        }

        /// <summary>
        /// Releases the single JPEG2000Image. The field is not cleared, so later calls would reach
        /// the released instance.
        /// </summary>
        public override void Dispose()
        {
            m_JPEG2000.Dispose();
        }

    }
}
