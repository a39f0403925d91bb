/*
 * Wraps three native projection calls behind an abstract base, with this subclass binding them to
 * the 32-bit library. Init returns an opaque native handle, and Transform and Free take handles of
 * that kind.
 */
using System;
using System.Runtime.InteropServices;

namespace Proj4Extension
{
    public abstract class Proj4
    {
        public abstract IntPtr Init(int argc, string[] args);
        public abstract string Free(IntPtr projPJ);
        public abstract int Transform(IntPtr srcCs, IntPtr destCs, long pointCount, double[] x, double[] y, double[] z);
    }
    public class Proj4Extensionx86 : Proj4
    {
        [DllImport("CalteToProjectionX86.dll", EntryPoint = "pj_init")]
        private static extern IntPtr pj_init(int argc, string[] args);

        [DllImport("CalteToProjectionX86.dll", EntryPoint = "pj_free")]
        private static extern void pj_free(IntPtr projPJ);

        [DllImport("CalteToProjectionX86.dll", EntryPoint = "pj_transform")]
        private static extern int pj_transform(IntPtr srcCs, IntPtr destCs,long pointCount, double[] x, double[] y, double[] z);

        /// <summary>
        /// Passes argc and the argument strings straight through, with no check that argc matches
        /// args.Length.
        /// </summary>
        public override IntPtr Init(int argc, string[] args)
        {
            return pj_init(argc, args);
        }

        /// <summary>
        /// After the native release this always returns null, so the string result carries no
        /// information.
        /// </summary>
        public override string Free(IntPtr projPJ)
        {
            pj_free(projPJ);
            return null;
        }

        public override int Transform(IntPtr srcCs, IntPtr destCs, long pointCount, double[] x, double[] y, double[] z)
        {
            // The native status code is returned unchanged for the caller to check.
            return pj_transform(srcCs, destCs, pointCount, x, y, z);
        }
    }
}
