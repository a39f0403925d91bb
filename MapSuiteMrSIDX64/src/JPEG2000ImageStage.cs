using LizardTech;

namespace MapSuiteMrSIDX64
{
    public partial class JPEG2000Image
    {
        /// <summary>
        /// (cx, cy) is the centre of the region; level gives the magnification, as
        /// NormalizeParameter reads it. Null when nothing is loaded or the region is empty.
        /// </summary>
        public unsafe System.Drawing.Bitmap GetBitmap(int cx, int cy, int width, int height, int level)
        {
            if (m_JPEG2000File == null)
            {
                return null;
            }

            double factor = level;
            NormalizeParameter(ref cx, ref cy, ref width, ref height, ref factor);
            return MrSIDNative.GetSceneBitmap(m_JPEG2000File, cx, cy, width, height, factor);
        }

        public unsafe int GetWidth()
        {
            return m_JPEG2000File == null ? 0 : m_JPEG2000File->Width;
        }

        public unsafe int GetHeight()
        {
            return m_JPEG2000File == null ? 0 : m_JPEG2000File->Height;
        }

        /// <summary>
        /// Opens the file, first releasing the one that is open. When it cannot be opened, false
        /// is returned and nothing is loaded.
        /// </summary>
        public unsafe bool LoadFile(string filename)
        {
            DisposeUnManagedResources();
            using (MyString name = new MyString(filename))
            {
                m_JPEG2000File = LTIImageStage.Open(name.GetAnsiCharArray());
            }

            return m_JPEG2000File != null;
        }

        public unsafe bool HasWorldInfo()
        {
            return m_JPEG2000File != null && m_JPEG2000File->HasWorldFile != 0;
        }

        /// <summary>
        /// The six world-file values, in world-file order; null when the file has none.
        /// </summary>
        public unsafe float[] GetWorldFile()
        {
            if (!HasWorldInfo())
            {
                return null;
            }

            float[] worldFile = new float[6];
            for (int i = 0; i < 6; i++)
            {
                worldFile[i] = (float)m_JPEG2000File->WorldFile[i];
            }
            return worldFile;
        }

        private unsafe void DisposeUnManagedResources()
        {
            LTIImageStage.Release(m_JPEG2000File);
            m_JPEG2000File = null;
        }
    }
}
