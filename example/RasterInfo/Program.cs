/*
 * Opens the raster named by the first argument and prints its size, world file and SRID. It saves
 * a BMP at twice the image size, then converts 10E 50N to UTM zone 32. Exit code 2 means bad
 * usage, 1 means the file could not be opened, and 0 means success.
 */
using System;
using System.Globalization;
using System.Linq;
using MapSuiteGeoRaster;
using Proj4Extension;

namespace RasterInfo
{
    /// <summary>
    /// The libraries' example: describes a raster file, saves a scaled BMP of it, and converts a
    /// lon/lat point to UTM.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: mono RasterInfo.exe RASTER [OUTPUT.bmp]");
                return 2;
            }

            // Both an unknown extension, where Create returns null, and a failed load end with
            // exit code 1.
            _GeoImage image = _GeoImage.Create(args[0]);
            if (image == null || !image.LoadFile(args[0]))
            {
                Console.Error.WriteLine("cannot open " + args[0]);
                return 1;
            }

            int width = image.GetWidth();
            int height = image.GetHeight();
            float[] worldFile = image.GetWorldFile();
            Console.WriteLine("width: {0}, height: {1}", width, height);
            Console.WriteLine("world file: {0}", worldFile == null ? "none" : string.Join(" ", worldFile.Select(value => value.ToString(CultureInfo.InvariantCulture))));
            Console.WriteLine("srid: {0}", image.SupportsSrid() ? image.GetSrid().ToString(CultureInfo.InvariantCulture) : "not available");

            string output = args.Length > 1 ? args[1] : "scaled.bmp";
            // Centring on (width/2, height/2) with the full size covers the whole image. For
            // example, a 100 x 80 image gives centre (50, 40) and a 200 x 160 output. The returned
            // bitmap is disposed because only the file is wanted.
            image.SaveScaledBitmap(output, width / 2, height / 2, width, height, width * 2, height * 2).Dispose();
            Console.WriteLine("saved {0} ({1} x {2})", output, width * 2, height * 2);
            image.Dispose();

            Proj4 proj = new Proj4Extensionx86();
            IntPtr wgs84 = proj.Init(2, new[] { "proj=longlat", "datum=WGS84" });
            IntPtr utm32 = proj.Init(3, new[] { "proj=utm", "zone=32", "datum=WGS84" });
            // The lon/lat input is in radians, and Transform's results are read back from the same
            // arrays.
            double[] x = { 10 * Math.PI / 180 };
            double[] y = { 50 * Math.PI / 180 };
            proj.Transform(wgs84, utm32, 1, x, y, null);
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "10E 50N in UTM zone 32N: {0:F2} {1:F2}", x[0], y[0]));
            proj.Free(wgs84);
            proj.Free(utm32);
            return 0;
        }
    }
}
