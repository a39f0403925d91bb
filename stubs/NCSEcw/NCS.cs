// Stand-in for the ECW SDK (namespace NCS) that the ECW readers of MapSuiteECWX64 and
// MapSuiteECWX86 call; the SDK cannot be had, and no served package decodes ECW. In place of an ECW file it reads a plain
// file: one ASCII header line "width height cellSizeX cellSizeY originX originY projection datum",
// space-separated, numbers in invariant culture, ended by '\n'; then width x height x 3 bytes of
// RGB, rows from the top. A view of the file is given line by line, resampled to the nearest pixel.
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace NCS
{
    /// <summary>
    /// The open file and its view.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct CView
    {
        public byte* Pixels;
        public int NextLine;
        public int Width;
        public int Height;
        public int ViewLeft;
        public int ViewTop;
        public int ViewWidth;
        public int ViewHeight;
        public int OutputWidth;
        public int OutputHeight;
        public double CellSizeX;
        public double CellSizeY;
        public double OriginX;
        public double OriginY;
        /// <summary>ANSI strings in unmanaged memory.</summary>
        public IntPtr Projection;
        public IntPtr Datum;
    }

    /// <summary>
    /// Begins with its CView, so a CRenderer* can be read as a CView*. It lives in unmanaged
    /// memory from Open to Close.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct CRenderer
    {
        public CView View;

        /// <summary>
        /// Reads the file into a new renderer; null when the file is missing or not in the format.
        /// </summary>
        public static CRenderer* Open(string fileName)
        {
            byte[] bytes;
            try
            {
                bytes = File.ReadAllBytes(fileName);
            }
            catch (Exception)
            {
                return null;
            }

            int headerEnd = Array.IndexOf(bytes, (byte)'\n');
            string[] header = headerEnd < 0 ? new string[0] : Encoding.ASCII.GetString(bytes, 0, headerEnd).Split(' ');
            int width, height;
            double[] values = new double[4];
            if (header.Length != 8
                || !int.TryParse(header[0], NumberStyles.None, CultureInfo.InvariantCulture, out width)
                || !int.TryParse(header[1], NumberStyles.None, CultureInfo.InvariantCulture, out height)
                || (long)width * height * 3 != bytes.Length - headerEnd - 1)
            {
                return null;
            }
            for (int i = 0; i < 4; i++)
            {
                if (!double.TryParse(header[i + 2], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]))
                {
                    return null;
                }
            }

            CRenderer* renderer = (CRenderer*)Marshal.AllocHGlobal(sizeof(CRenderer));
            *renderer = new CRenderer();
            CView* view = &renderer->View;
            view->Width = width;
            view->Height = height;
            view->CellSizeX = values[0];
            view->CellSizeY = values[1];
            view->OriginX = values[2];
            view->OriginY = values[3];
            view->Projection = Marshal.StringToHGlobalAnsi(header[6]);
            view->Datum = Marshal.StringToHGlobalAnsi(header[7]);
            view->Pixels = (byte*)Marshal.AllocHGlobal(bytes.Length - headerEnd - 1);
            Marshal.Copy(bytes, headerEnd + 1, (IntPtr)view->Pixels, bytes.Length - headerEnd - 1);
            return renderer;
        }

        /// <summary>
        /// Closes the file and frees the renderer; a null renderer is ignored.
        /// </summary>
        public static void Close(CRenderer* renderer)
        {
            if (renderer == null)
            {
                return;
            }
            Marshal.FreeHGlobal((IntPtr)renderer->View.Pixels);
            Marshal.FreeHGlobal(renderer->View.Projection);
            Marshal.FreeHGlobal(renderer->View.Datum);
            Marshal.FreeHGlobal((IntPtr)renderer);
        }

        /// <summary>
        /// Sets the rectangle of image pixels to read and the size to give it at; false when the
        /// rectangle is not inside the image or a size is not positive.
        /// </summary>
        public bool SetView(int left, int top, int width, int height, int outputWidth, int outputHeight)
        {
            if (left < 0 || top < 0 || width <= 0 || height <= 0 || outputWidth <= 0 || outputHeight <= 0
                || left + width > View.Width || top + height > View.Height)
            {
                return false;
            }
            View.ViewLeft = left;
            View.ViewTop = top;
            View.ViewWidth = width;
            View.ViewHeight = height;
            View.OutputWidth = outputWidth;
            View.OutputHeight = outputHeight;
            View.NextLine = 0;
            return true;
        }

        /// <summary>
        /// Writes the view's next line, OutputWidth pixels of red, green and blue; false once every
        /// line has been read.
        /// </summary>
        public bool ReadLineRGB(byte* rgb)
        {
            if (View.NextLine >= View.OutputHeight)
            {
                return false;
            }
            int row = View.ViewTop + (int)((View.NextLine + 0.5) * View.ViewHeight / View.OutputHeight);
            for (int i = 0; i < View.OutputWidth; i++)
            {
                int column = View.ViewLeft + (int)((i + 0.5) * View.ViewWidth / View.OutputWidth);
                byte* pixel = View.Pixels + ((long)row * View.Width + column) * 3;
                rgb[i * 3] = pixel[0];
                rgb[i * 3 + 1] = pixel[1];
                rgb[i * 3 + 2] = pixel[2];
            }
            View.NextLine++;
            return true;
        }
    }

    /// <summary>
    /// Maps ECW projection and datum names to EPSG codes and back, by rule: GEODETIC with WGS84 is
    /// 4326, NUTMzz with WGS84 is 326zz and SUTMzz with WGS84 is 327zz, for zones 1 to 60.
    /// </summary>
    public static class Epsg
    {
        public static int GetEPSGCode(string projection, string datum)
        {
            if (datum != "WGS84" || projection == null)
            {
                return 0;
            }
            if (projection == "GEODETIC")
            {
                return 4326;
            }
            int zone;
            if (projection.Length > 4 && (projection.StartsWith("NUTM") || projection.StartsWith("SUTM"))
                && int.TryParse(projection.Substring(4), NumberStyles.None, CultureInfo.InvariantCulture, out zone)
                && zone >= 1 && zone <= 60)
            {
                return (projection[0] == 'N' ? 32600 : 32700) + zone;
            }
            return 0;
        }

        /// <summary>
        /// Gives the names of an EPSG code; false, with null names, for a code that has none.
        /// </summary>
        public static bool GetProjectionAndDatum(int epsgCode, out string projection, out string datum)
        {
            projection = null;
            datum = null;
            int zone = epsgCode % 100;
            if (epsgCode == 4326)
            {
                projection = "GEODETIC";
            }
            else if ((epsgCode / 100 == 326 || epsgCode / 100 == 327) && zone >= 1 && zone <= 60)
            {
                projection = (epsgCode / 100 == 326 ? "NUTM" : "SUTM") + zone.ToString("00", CultureInfo.InvariantCulture);
            }
            if (projection != null)
            {
                datum = "WGS84";
            }
            return projection != null;
        }
    }
}
