using LizardTech;

namespace MapSuiteMrSIDX64
{
    public partial class MrSIDImage
    {
        /// <summary>
        /// (cx, cy) is the centre of the region; level gives the magnification, as
        /// NormalizeParameter reads it. Null when nothing is loaded or the region is empty.
        /// </summary>
        public unsafe System.Drawing.Bitmap GetBitmap(int cx, int cy, int width, int height, int level)
        {
            if (m_SidFile == null)
            {
                return null;
            }

            double factor = level;
            NormalizeParameter(ref cx, ref cy, ref width, ref height, ref factor);
            return MrSIDNative.GetSceneBitmap(m_SidFile, cx, cy, width, height, factor);
        }

        public unsafe int GetWidth()
        {
            return m_SidFile == null ? 0 : m_SidFile->Width;
        }

        public unsafe int GetHeight()
        {
            return m_SidFile == null ? 0 : m_SidFile->Height;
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
                m_SidFile = LTIImageStage.Open(name.GetAnsiCharArray());
            }

            return m_SidFile != null;
        }
    }
}
