/*
 * Tests the JPEG2000Image reader against an 8 by 8 fixture of four coloured quadrants. It checks
 * centred and scaled regions, the world file read from beside the image, clipping at the edges,
 * and null or false results when nothing usable is loaded. A last test feeds MrSIDImage a PNG
 * written under a .sid name.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using MapSuiteMrSIDX64;
using Xunit;

namespace Tests
{
    public class JPEG2000ImageTests
    {
        // data/quadrants.jp2 is 8 by 8: red, green on top, blue, white below. Made once, losslessly,
        // from a PPM of that pattern with Debian's opj_compress: opj_compress -i q.ppm -o quadrants.jp2 -n 2
        private static readonly string Fixture = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "quadrants.jp2");
        private static readonly Color Red = Color.FromArgb(255, 0, 0);
        private static readonly Color Green = Color.FromArgb(0, 255, 0);
        private static readonly Color Blue = Color.FromArgb(0, 0, 255);
        private static readonly Color White = Color.FromArgb(255, 255, 255);

        [Fact]
        public void CentredRegionHasTheFixtureColours()
        {
            using (JPEG2000Image image = new JPEG2000Image())
            {
                Assert.True(image.LoadFile(Fixture));
                Assert.Equal(new[] { 8, 8 }, new[] { image.GetWidth(), image.GetHeight() });
                // Centre (4, 4) at 4 by 4 covers columns and rows 2 to 5, so each corner falls in
                // a different quadrant: (0, 0) is image (2, 2), which is red, and (3, 3) is image
                // (5, 5), which is white.
                using (Bitmap bitmap = image.GetBitmap(4, 4, 4, 4))
                {
                    Assert.Equal(new[] { Red, Green, Blue, White }, new[] { bitmap.GetPixel(0, 0), bitmap.GetPixel(3, 0), bitmap.GetPixel(0, 3), bitmap.GetPixel(3, 3) });
                }
            }
        }

        [Fact]
        public void ScaledBitmapHasTheDestinationSize()
        {
            using (JPEG2000Image image = new JPEG2000Image())
            {
                image.LoadFile(Fixture);
                using (Bitmap bitmap = image.GetScaledBitmap(4, 4, 8, 8, 16, 16))
                {
                    Assert.Equal(new Size(16, 16), bitmap.Size);
                    // The whole image is doubled, so pixel 6 maps to source 3 and pixel 9 to
                    // source 4, each just inside a quadrant edge.
                    Assert.Equal(new[] { Red, Green, Blue, White }, new[] { bitmap.GetPixel(6, 6), bitmap.GetPixel(9, 6), bitmap.GetPixel(6, 9), bitmap.GetPixel(9, 9) });
                }
                // A zero source width gives null.
                Assert.Null(image.GetScaledBitmap(4, 4, 0, 8, 16, 16));
            }
        }

        [Fact]
        public void WorldFileComesFromTheJ2wBesideTheImage()
        {
            using (JPEG2000Image image = new JPEG2000Image())
            {
                image.LoadFile(Fixture);
                Assert.True(image.HasWorldInfo());
                Assert.Equal(new float[] { 2.5f, 0, 0, -2.5f, 1000, 2000 }, image.GetWorldFile());

                string alone = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".jp2");
                File.Copy(Fixture, alone);
                // Reloading the same instance with a copy that has no .j2w beside it must clear
                // the earlier world info.
                Assert.True(image.LoadFile(alone));
                Assert.False(image.HasWorldInfo());
                Assert.Null(image.GetWorldFile());
            }
        }

        [Fact]
        public void ErrorPathsGiveFalseOrNullAndEdgesClip()
        {
            using (JPEG2000Image image = new JPEG2000Image())
            {
                // Before any load, reads give null.
                Assert.Null(image.GetBitmap(4, 4, 4, 4));
                Assert.False(image.LoadFile(Path.Combine(Path.GetTempPath(), "missing.jp2")));
                Assert.False(image.IsFileLoaded());

                image.LoadFile(Fixture);
                Assert.Null(image.GetBitmap(4, 4, 0, 4));
                // Centre (8, 4), 4 by 4: columns 6 to 9 are clipped to 6 and 7.
                using (Bitmap bitmap = image.GetBitmap(8, 4, 4, 4))
                {
                    // Unlike the ERDASImage reader, this reader shrinks the bitmap to the clipped
                    // 2 by 4 region. Pixel column 1 is image column 7, which lies in the green top
                    // quadrant at row 2 and the white bottom quadrant at row 5.
                    Assert.Equal(new Size(2, 4), bitmap.Size);
                    Assert.Equal(new[] { Green, White }, new[] { bitmap.GetPixel(1, 0), bitmap.GetPixel(1, 3) });
                }
            }
        }

        [Fact]
        public void MrSIDImageReadsAnImageFile()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".sid");
            using (Bitmap png = new Bitmap(4, 2, PixelFormat.Format24bppRgb))
            {
                for (int x = 0; x < 4; x++)
                {
                    // The top row is red, red, green, green, and the bottom row is all blue.
                    png.SetPixel(x, 0, x < 2 ? Red : Green);
                    png.SetPixel(x, 1, Blue);
                }
                // The content is PNG even though the name ends in .sid, and LoadFile still accepts
                // it.
                png.Save(path, ImageFormat.Png);
            }

            using (MrSIDImage image = new MrSIDImage())
            {
                Assert.False(image.LoadFile(path + ".missing"));
                Assert.True(image.LoadFile(path));
                // Centre (2, 1) at 4 by 2 takes the whole image, so pixels map one to one.
                using (Bitmap bitmap = image.GetBitmap(2, 1, 4, 2))
                {
                    Assert.Equal(new[] { Red, Green, Blue }, new[] { bitmap.GetPixel(1, 0), bitmap.GetPixel(2, 0), bitmap.GetPixel(3, 1) });
                }
            }
        }
    }
}
