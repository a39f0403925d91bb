using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace MapSuiteECWX86
{
    public partial class ERDASImage
    {
        /// <summary>
        /// Opens the file, first closing the one that is open. When it cannot be opened, false is
        /// returned and nothing is loaded.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool LoadFile(String filename)
        {
            DisposeAdditional();
            m_pECWFile = NCS.CRenderer.Open(filename);
            if (m_pECWFile == null)
            {
                return false;
            }

            m_filename = filename;
            return true;
        }

        /// <summary>
        /// (cx, cy) is the centre of the region. The region is clipped to the image and rendered
        /// at destWidth by destHeight; null when nothing is loaded, a size is zero or the clipped
        /// region is empty.
        /// </summary>
        public unsafe System.Drawing.Bitmap GetScaledBitmap(int cx, int cy, int width, int height, int destWidth, int destHeight)
        {
            if (m_pECWFile == null || width == 0 || height == 0 || destWidth == 0 || destHeight == 0)
            {
                return null;
            }

            int x = cx - width / 2;
            int y = cy - height / 2;
            if (x < 0)
            {
                width += x;
                x = 0;
            }
            if (width >= GetWidth() - x)
                width = GetWidth() - x;
            if (y < 0)
            {
                height += y;
                y = 0;
            }
            if (height >= GetHeight() - y)
                height = GetHeight() - y;

            if (!m_pECWFile->SetView(x, y, width, height, destWidth, destHeight))
            {
                return null;
            }

            System.Drawing.Bitmap retBitmap = new System.Drawing.Bitmap(destWidth, destHeight, PixelFormat.Format24bppRgb);
            BitmapData data = retBitmap.LockBits(new Rectangle(0, 0, destWidth, destHeight), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            for (int row = 0; row < destHeight; row++)
            {
                byte* line = (byte*)data.Scan0 + row * data.Stride;
                m_pECWFile->ReadLineRGB(line);
                // The bitmap keeps each pixel as blue, green, red.
                for (int i = 0; i < destWidth * 3; i += 3)
                {
                    byte red = line[i];
                    line[i] = line[i + 2];
                    line[i + 2] = red;
                }
            }
            retBitmap.UnlockBits(data);

            return retBitmap;
        }

        /// <summary>
        /// The six world-file values: {cellSizeX, 0, 0, cellSizeY, originX, originY}; null when
        /// nothing is loaded.
        /// </summary>
        public unsafe float[] GetWorldFile()
        {
            if (m_pECWFile == null)
            {
                return null;
            }

            NCS.CView* view = (NCS.CView*)m_pECWFile;
            return new float[] { (float)view->CellSizeX, 0, 0, (float)view->CellSizeY, (float)view->OriginX, (float)view->OriginY };
        }

        /// <summary>
        /// Writes the ECW projection and datum names of an EPSG code as ANSI strings from
        /// Marshal.StringToHGlobalAnsi, which the caller frees with Marshal.FreeHGlobal; null
        /// pointers for a code with no names.
        /// </summary>
        public unsafe void GetProjectionAndDatum(int srid, sbyte** projection, sbyte** datum)
        {
            string projectionName;
            string datumName;
            NCS.Epsg.GetProjectionAndDatum(srid, out projectionName, out datumName);
            *projection = (sbyte*)Marshal.StringToHGlobalAnsi(projectionName);
            *datum = (sbyte*)Marshal.StringToHGlobalAnsi(datumName);
        }

        private unsafe void DisposeAdditional()
        {
            NCS.CRenderer.Close(m_pECWFile);
            m_pECWFile = null;
        }
    }
}
