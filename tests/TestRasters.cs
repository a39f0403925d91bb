using System.IO;
using System.Text;

namespace Tests
{
    internal static class TestRasters
    {
        /// <summary>
        /// Writes an 8 by 4 file in the ECW stand-in's format: the left half red, the right half
        /// blue, cells of 2.5 by -2.5 from the origin (1000, 2000).
        /// </summary>
        public static string WriteEcw(string projection)
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".ecw");
            using (FileStream stream = File.Create(path))
            {
                byte[] header = Encoding.ASCII.GetBytes("8 4 2.5 -2.5 1000 2000 " + projection + " WGS84\n");
                stream.Write(header, 0, header.Length);
                for (int i = 0; i < 8 * 4; i++)
                {
                    bool left = i % 8 < 4;
                    stream.Write(new byte[] { (byte)(left ? 255 : 0), 0, (byte)(left ? 0 : 255) }, 0, 3);
                }
            }
            return path;
        }
    }
}
