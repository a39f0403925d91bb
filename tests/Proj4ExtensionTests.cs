/*
 * Checks the x86 Proj4 wrapper. Init turns a parameter array into a handle, or into zero if it
 * fails. Transform converts coordinate arrays in place between two handles and returns 0 on
 * success, and Free releases each handle.
 */
using System;
using Proj4Extension;
using Xunit;

namespace Tests
{
    public class Proj4ExtensionTests
    {
        private const double DegToRad = Math.PI / 180;

        [Fact]
        public void TransformsLonLatToUtmAndBack()
        {
            Proj4 proj = new Proj4Extensionx86();
            IntPtr wgs84 = proj.Init(3, new[] { "+proj=longlat", "+datum=WGS84", "+no_defs" });
            // Parameters are accepted with or without the leading plus sign.
            IntPtr utm32 = proj.Init(3, new[] { "proj=utm", "zone=32", "datum=WGS84" });
            Assert.NotEqual(IntPtr.Zero, wgs84);
            Assert.NotEqual(IntPtr.Zero, utm32);

            // Coordinates go in as radians. 9 degrees east is the central meridian of zone 32, so
            // the first point lands on easting 500000 at the equator.
            double[] x = { 9 * DegToRad, 10 * DegToRad };
            double[] y = { 0, 50 * DegToRad };
            Assert.Equal(0, proj.Transform(wgs84, utm32, 2, x, y, null));
            Assert.Equal(500000, x[0], 2);
            Assert.Equal(0, y[0], 2);
            Assert.Equal(571666.45, x[1], 2);
            Assert.Equal(5539109.82, y[1], 2);

            Assert.Equal(0, proj.Transform(utm32, wgs84, 2, x, y, null));
            Assert.Equal(10, x[1] / DegToRad, 9);
            Assert.Equal(50, y[1] / DegToRad, 9);

            proj.Free(wgs84);
            proj.Free(utm32);
        }

        [Fact]
        public void UnknownProjectionGivesNoHandle()
        {
            Proj4 proj = new Proj4Extensionx86();
            Assert.Equal(IntPtr.Zero, proj.Init(1, new[] { "proj=nosuchprojection" }));
        }
    }
}
