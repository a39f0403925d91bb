using System.Runtime.InteropServices;

namespace MapSuiteECWX64
{
    internal static class EcwNative
    {
        /// <summary>
        /// The EPSG code of the open file's projection and datum; 0 for a null view or unknown
        /// names.
        /// </summary>
        unsafe public static int GetEpsgCode(NCS.CView* view)
        {
            if (view == null)
            {
                return 0;
            }

            return NCS.Epsg.GetEPSGCode(Marshal.PtrToStringAnsi(view->Projection), Marshal.PtrToStringAnsi(view->Datum));
        }
    }
}
