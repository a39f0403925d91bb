/*
 * Defines the common contract for raster readers. Create picks a reader by file extension, and the
 * caller then loads the file with LoadFile, reads its size, world file and bitmaps, and finally
 * calls Dispose. Every reader must serve the abstract members. The virtual ones default to
 * reporting nothing available: false, 0, or no output written. Bool results carry a one-byte
 * marshalling attribute for native callers.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace MapSuiteGeoRaster
{
    /// <summary>
    /// The raster interface that the ECW and JPEG 2000 adapters serve. Members that only one
    /// adapter serves answer "not available" here. Dispose releases the reader and its file.
    /// </summary>
    public abstract class _GeoImage : IDisposable
    {
        /// <summary>
        /// Picks the adapter by the file's extension: .ecw, .jp2 or .j2k; null for any other. The
        /// caller then calls LoadFile.
        /// </summary>
        public static _GeoImage Create(string filename)
        {
            // GetExtension keeps the leading dot, and ToLowerInvariant makes the match ignore
            // case, so "Map.JP2" gives ".jp2" and a JPEG 2000 reader. A name with no extension
            // gives an empty string and falls to null.
            switch (Path.GetExtension(filename).ToLowerInvariant())
            {
                case ".ecw":
                    return new GeoImageECW();
                case ".jp2":
                case ".j2k":
                    return new GeoImageJPEG2000();
                default:
                    return null;
            }
        }

        public abstract Bitmap GetBitmap(int cx, int cy, int width, int height);
        public abstract Bitmap SaveBitmap(string filename, int cx, int cy, int width, int height);
        public abstract Bitmap GetScaledBitmap(int cx, int cy, int width, int height, int destWidth, int destHeight);
        public abstract Bitmap SaveScaledBitmap(string filename, int cx, int cy, int width, int height, int destWidth, int destHeight);
        [return: MarshalAs(UnmanagedType.U1)]
        public abstract bool LoadFile(string filename);
        [return: MarshalAs(UnmanagedType.U1)]
        public abstract bool SetPassword(string pwd);
        [return: MarshalAs(UnmanagedType.U1)]
        public abstract bool IsLocked();
        public abstract int GetWidth();
        public abstract int GetHeight();
        public abstract float[] GetWorldFile();
        public abstract int GetMaxLevel();
        [return: MarshalAs(UnmanagedType.U1)]
        public abstract bool IsFileLoaded();
        [return: MarshalAs(UnmanagedType.U1)]
        public abstract bool HasWorldInfo();
        public abstract void Dispose();

        /// <summary>
        /// Callers check this before GetSrid, because 0 from GetSrid is also the default for a
        /// reader with no code.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool SupportsSrid()
        {
            return false;
        }

        public virtual int GetSrid()
        {
            return 0;
        }

        /// <summary>
        /// The default writes nothing through either pointer, so callers must set both to null
        /// first to tell that no names came back.
        /// </summary>
        public virtual unsafe void GetProjectionAndDatum(int nSridCode, sbyte** projectionName, sbyte** datumName)
        {
        }

        /// <summary>
        /// Each getter below returns false by default and leaves its ref argument unchanged, so the
        /// caller's value only means something when true comes back.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool GetXResolution(ref double XResolution)
        {
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool GetYResolution(ref double YResolution)
        {
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool GetXU(ref double XU)
        {
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool GetYU(ref double YU)
        {
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool GetXRotate(ref double xRotation)
        {
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool GetYRotate(ref double yRotation)
        {
            return false;
        }
    }
}
