/*
 * Tests the x86 and x64 ERDASImage readers on the 8 by 4 raster from TestRasters.WriteEcw, which
 * is red in columns 0 to 3 and blue in columns 4 to 7. Every read follows a LoadFile call, and
 * after a failed load, reads give false or null.
 */
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;
using ERDASImageX64 = MapSuiteECWX64.ERDASImage;
using ERDASImageX86 = MapSuiteECWX86.ERDASImage;

namespace Tests
{
    public class ERDASImageTests
    {
        private static readonly Color Red = Color.FromArgb(255, 0, 0);
        private static readonly Color Blue = Color.FromArgb(0, 0, 255);

        [Fact]
        public void CentredRegionHasTheImageColours()
        {
            using (ERDASImageX86 image = new ERDASImageX86())
            {
                Assert.True(image.LoadFile(TestRasters.WriteEcw("NUTM32")));
                // Centre (4, 2), 4 by 2: columns 2 to 5 and rows 1 to 2.
                using (Bitmap bitmap = image.GetBitmap(4, 2, 4, 2))
                {
                    Assert.Equal(new Size(4, 2), bitmap.Size);
                    // Bitmap pixel (1, 0) is image column 3, the last red column, and (2, 1) is
                    // column 4 on row 2, the first blue column.
                    Assert.Equal(Red, bitmap.GetPixel(1, 0));
                    Assert.Equal(Blue, bitmap.GetPixel(2, 1));
                }
            }
        }

        [Fact]
        public void SaveScaledBitmapWritesBmpOfDestinationSize()
        {
            using (ERDASImageX86 image = new ERDASImageX86())
            {
                image.LoadFile(TestRasters.WriteEcw("NUTM32"));
                string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".bmp");
                // Centre (4, 2) at 8 by 4 covers the whole image, and scaling it to 16 by 8 turns
                // each source pixel into a 2 by 2 block. The returned object is disposed at once,
                // so only the saved file is checked.
                image.SaveScaledBitmap(path, 4, 2, 8, 4, 16, 8).Dispose();
                using (Bitmap saved = new Bitmap(path))
                {
                    Assert.Equal(new Size(16, 8), saved.Size);
                    // Saved column 7 halves to source column 3, which is red, and saved column 8
                    // halves to source column 4, which is blue.
                    Assert.Equal(Red, saved.GetPixel(7, 7));
                    Assert.Equal(Blue, saved.GetPixel(8, 0));
                }
            }
        }

        [Fact]
        public unsafe void GettersAndWorldFileGiveTheHeaderValues()
        {
            using (ERDASImageX86 image = new ERDASImageX86())
            {
                image.LoadFile(TestRasters.WriteEcw("NUTM32"));
                double xResolution = 0, yResolution = 0, xu = 0, yu = 0;
                Assert.True(image.GetXResolution(&xResolution) && image.GetYResolution(&yResolution));
                Assert.True(image.GetXU(&xu) && image.GetYU(&yu));
                Assert.Equal(new[] { 8, 4 }, new[] { image.GetWidth(), image.GetHeight() });
                Assert.Equal(new[] { 2.5, -2.5, 1000, 2000 }, new[] { xResolution, yResolution, xu, yu });
                // The six values follow the usual world file order: x cell size, two zero rotation
                // terms, y cell size, then the origin. They match the header values 2.5 -2.5 1000
                // 2000.
                Assert.Equal(new float[] { 2.5f, 0, 0, -2.5f, 1000, 2000 }, image.GetWorldFile());
            }
        }

        [Fact]
        public unsafe void EpsgCodeAndNamesFollowTheMapping()
        {
            using (ERDASImageX86 image = new ERDASImageX86())
            {
                image.LoadFile(TestRasters.WriteEcw("NUTM32"));
                Assert.Equal(32632, image.GetEPSGCode());

                sbyte* projection;
                sbyte* datum;
                // The caller owns both returned strings and frees them here with FreeHGlobal.
                image.GetProjectionAndDatum(4326, &projection, &datum);
                Assert.Equal("GEODETIC", new string(projection));
                Assert.Equal("WGS84", new string(datum));
                Marshal.FreeHGlobal((System.IntPtr)projection);
                Marshal.FreeHGlobal((System.IntPtr)datum);

                // Both pointers still hold the freed addresses, so the null check passes only if
                // this call writes null to both.
                image.GetProjectionAndDatum(32661, &projection, &datum);
                Assert.True(projection == null && datum == null);
            }
        }

        [Fact]
        public void MissingFileLoadsNothing()
        {
            using (ERDASImageX86 image = new ERDASImageX86())
            {
                Assert.False(image.LoadFile(Path.Combine(Path.GetTempPath(), "missing.ecw")));
                Assert.False(image.IsFileLoaded());
                Assert.Null(image.GetBitmap(4, 2, 4, 2));
            }
        }

        [Fact]
        public void RegionAcrossTheEdgeIsClipped()
        {
            using (ERDASImageX86 image = new ERDASImageX86())
            {
                image.LoadFile(TestRasters.WriteEcw("NUTM32"));
                // Centre (8, 2), 4 wide: columns 6 to 9, clipped to 6 and 7, both blue.
                using (Bitmap bitmap = image.GetBitmap(8, 2, 4, 4))
                {
                    // Pixel (3, 3) is read, so unlike the JPEG2000 reader this bitmap keeps at
                    // least the requested 4 by 4 size. It is filled only from the two blue
                    // columns.
                    Assert.Equal(Blue, bitmap.GetPixel(0, 0));
                    Assert.Equal(Blue, bitmap.GetPixel(3, 3));
                }
                // Centre 20 gives columns 18 to 21, wholly outside the 8 columns, so nothing is
                // left and the result is null.
                Assert.Null(image.GetBitmap(20, 2, 4, 4));
            }
        }

        [Fact]
        public void X64BuildLoadsRendersAndCloses()
        {
            ERDASImageX64 image = new ERDASImageX64();
            Assert.False(image.LoadFile(Path.Combine(Path.GetTempPath(), "missing.ecw")));
            Assert.True(image.LoadFile(TestRasters.WriteEcw("SUTM05")));
            Assert.Equal(32705, image.GetEPSGCode());
            using (Bitmap bitmap = image.GetBitmap(4, 2, 4, 2))
            {
                Assert.Equal(Red, bitmap.GetPixel(0, 0));
                Assert.Equal(Blue, bitmap.GetPixel(3, 1));
            }
            // There is no using block here, so Dispose is called directly, and it must also unload
            // the file.
            image.Dispose();
            Assert.False(image.IsFileLoaded());
        }
    }
}
