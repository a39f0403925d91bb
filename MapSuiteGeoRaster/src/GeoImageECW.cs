/*
 * Adapts an ERDASImage to the _GeoImage contract, so ECW rasters are read through the same calls
 * as other formats. The constructor creates the ERDASImage. LoadFile opens a file on it, and the
 * size, world-file, SRID and bitmap calls then read from that same instance until Dispose releases
 * it. Password and lock queries return constant false, and the image reports a single level.
 */
using System.Runtime.InteropServices;
using System.Drawing;
using MapSuiteECWX86;

namespace MapSuiteGeoRaster
{
    internal class GeoImageECW : _GeoImage
    {
        /// <summary>
        /// Assigned only in the constructor. Every forwarding method uses this one instance.
        /// </summary>
        private ERDASImage m_ECW;
        private string geoProjection;
        private string geoDatum;

        public GeoImageECW() :
            base()
        {
            m_ECW = new ERDASImage();
        }

        /// <summary>
        /// The region values are passed on unchanged, with no check here against GetWidth or
        /// GetHeight.
        /// </summary>
        public override Bitmap GetBitmap(int cx, int cy, int width, int height)
        {
            return m_ECW.GetBitmap(cx, cy, width, height);
        }

        /// <summary>
        /// Both the file write and the returned bitmap come from the ERDASImage call.
        /// </summary>
        public override Bitmap SaveBitmap(string filename, int cx, int cy, int width, int height)
        {
            return m_ECW.SaveBitmap(filename, cx, cy, width, height);
        }

        /// <summary>
        /// Passes the source region and the destination size together to ERDASImage, which produces
        /// the returned bitmap.
        /// </summary>
        public override Bitmap GetScaledBitmap(int cx, int cy, int width, int height, int destWidth, int destHeight)
        {
            return m_ECW.GetScaledBitmap(cx, cy, width, height, destWidth, destHeight);
        }

        public override Bitmap SaveScaledBitmap(string filename, int cx, int cy, int width, int height, int destWidth, int destHeight)
        {
            return m_ECW.SaveScaledBitmap(filename, cx, cy, width, height, destWidth, destHeight);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool LoadFile(string filename)
        {
            return m_ECW.LoadFile(filename);
        }

        /// <summary>
        /// Returns false without touching m_ECW, so a password is never accepted here.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool SetPassword(string pwd)
        {
            return false;
        }

        /// <summary>
        /// Every ECW image is reported as unlocked, whatever file is loaded.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool IsLocked()
        {
            return false;
        }

        public override int GetWidth()
        {
            return m_ECW.GetWidth();
        }

        public override int GetHeight()
        {
            return m_ECW.GetHeight();
        }

        public override float[] GetWorldFile()
        {
            // Returns null instead of throwing when m_ECW is null.
            if (m_ECW != null)
            {
                return m_ECW.GetWorldFile();
            }
            return null;
        }

        /// <summary>
        /// Fixed at 1 whatever the file, so callers see one level.
        /// </summary>
        public override int GetMaxLevel()
        {
            return 1;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool IsFileLoaded()
        {
            return m_ECW.IsFileLoaded();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool HasWorldInfo()
        {
            return m_ECW.HasWorldInfo();
        }

        /// <summary>
        /// Constant true, which tells callers they can use GetSrid for this format.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool SupportsSrid()
        {
            return true;
        }

        /// <summary>
        /// The SRID is the EPSG code reported by ERDASImage.
        /// </summary>
        public override int GetSrid()
        {
            return m_ECW.GetEPSGCode();
        }
        /// <summary>
        /// The caller needs an unsafe context. The two pointer-to-pointer outputs go to ERDASImage
        /// unchanged, together with nSridCode.
        /// </summary>
        public override unsafe void GetProjectionAndDatum(int nSridCode, sbyte** projectionName, sbyte** datumName)
        {
            m_ECW.GetProjectionAndDatum(nSridCode, projectionName, datumName);
        }

        /// <summary>
        /// The field still holds its reference afterwards, so any later call would reach the
        /// released ERDASImage.
        /// </summary>
        public override void Dispose()
        {
            m_ECW.Dispose();
        }
    }
}
