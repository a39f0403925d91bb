using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace MapSuiteECWX64
{
    public partial class ERDASImage
    {
        /// <summary>
        /// Opens the file, first closing the one that is open. When it cannot be opened, false is
        /// returned and nothing is loaded.
        /// </summary>
        unsafe public bool LoadFile(string filename)
        {
            CloseFile();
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
        unsafe public Bitmap GetScaledBitmap(int cx, int cy, int width, int height, int destWidth, int destHeight)
        {
            if (m_pECWFile == null || width == 0 || height == 0 || destWidth == 0 || destHeight == 0)
            {
                return null;
            }

            int imageWidth = m_pECWFile->View.Width;
            int imageHeight = m_pECWFile->View.Height;
            int x = cx - width / 2;
            int y = cy - height / 2;
            if (x < 0)
            {
                width += x;
                x = 0;
            }
            if (width >= imageWidth - x)
                width = imageWidth - x;
            if (y < 0)
            {
                height += y;
                y = 0;
            }
            if (height >= imageHeight - y)
                height = imageHeight - y;

            if (!m_pECWFile->SetView(x, y, width, height, destWidth, destHeight))
            {
                return null;
            }

            Bitmap bm = new Bitmap(destWidth, destHeight, PixelFormat.Format24bppRgb);
            BitmapData data = bm.LockBits(new Rectangle(0, 0, destWidth, destHeight), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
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
            bm.UnlockBits(data);

            return bm;
        }

        unsafe private void CloseFile()
        {
            NCS.CRenderer.Close(m_pECWFile);
            m_pECWFile = null;
        }
    }
}
