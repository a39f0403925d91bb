/*
 * Checks that _GeoImage.Create picks a reader by file extension. It also checks that each reader,
 * used through the shared type, behaves the same way for loading, sizing, scaling, disposal and
 * SRID.
 */
using System;
using System.Drawing;
using System.IO;
using MapSuiteGeoRaster;
using Xunit;

namespace Tests
{
    public class GeoImageTests
    {
        private static readonly string Jp2Fixture = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "quadrants.jp2");

        [Fact]
        public void EcwAndJp2LoadAndGiveScaledBitmaps()
        {
            // Each tuple holds a path and its expected width and height: the 8 by 4 generated ECW
            // file and the 8 by 8 JPEG2000 fixture.
            foreach (var file in new[] { Tuple.Create(TestRasters.WriteEcw("NUTM32"), 8, 4), Tuple.Create(Jp2Fixture, 8, 8) })
            {
                _GeoImage image = _GeoImage.Create(file.Item1);
                Assert.True(image.LoadFile(file.Item1));
                Assert.Equal(new[] { file.Item2, file.Item3 }, new[] { image.GetWidth(), image.GetHeight() });
                using (Bitmap bitmap = image.GetScaledBitmap(4, 2, 4, 4, 10, 6))
                {
                    Assert.Equal(new Size(10, 6), bitmap.Size);
                }
                image.Dispose();
                Assert.False(image.IsFileLoaded());
            }
        }

        [Fact]
        public void OnlyTheEcwAdapterGivesTheSrid()
        {
            string ecw = TestRasters.WriteEcw("NUTM32");
            _GeoImage image = _GeoImage.Create(ecw);
            image.LoadFile(ecw);
            Assert.True(image.SupportsSrid());
            Assert.Equal(32632, image.GetSrid());

            image = _GeoImage.Create(Jp2Fixture);
            image.LoadFile(Jp2Fixture);
            // The JPEG2000 reader gives no SRID, and GetSrid returns 0 for it.
            Assert.False(image.SupportsSrid());
            Assert.Equal(0, image.GetSrid());
        }

        [Fact]
        public void UnknownExtensionGivesNoAdapter()
        {
            // An extension with no reader gives null rather than throwing.
            Assert.Null(_GeoImage.Create("image.tif"));
        }
    }
}
