/*
 * Reads tiles from an ArcGIS compact cache in which each square of PacketSize × PacketSize tiles
 * is a .bundle data file next to a .bundlx index. GetTiled names the bundle from the tile's
 * bundle-aligned row and column and looks up the tile's 5-byte offset in the index. It then reads
 * a 4-byte length and that many image bytes from the bundle. GetTiledByCoord first turns a map
 * coordinate into a row and column using the level's resolution.
 */
using System;
using System.IO;
using System.Linq;

namespace BELMEZA.MapService.ArcGIS
{
    public static class ReadCompactCacheHelper
    {
        public static byte[] GetTiledByCoord(CacheInfo config, string cachePath, int level, double x, double y)
        {
            // Single throws unless exactly one LOD has this LevelID. Example: origin X -400,
            // resolution 2 and TileCols 256 make each tile 512 units wide, so x = 624 lands in
            // column (624 + 400) / 512 = 2.
            double resolution = config.TileCacheInfo.LODInfos.Single(tr => tr.LevelID == level).Resolution;

            int col = (int)((x - config.TileCacheInfo.TileOrigin.X) / (resolution * config.TileCacheInfo.TileCols));
            // Rows count downward from the origin's Y, so a larger y gives a smaller row. Points
            // left of or above the origin are clamped to column or row 0.
            int row = (int)((config.TileCacheInfo.TileOrigin.Y - y) / (resolution * config.TileCacheInfo.TileRows));
            col = col < 0 ? 0 : col;
            row = row < 0 ? 0 : row;

            return GetTiled(config, cachePath, level, row, col);
        }

        public static byte[] GetTiled(CacheInfo config, string cachePath, int level, int row, int col)
        {
            string bName = GetBundleName(config, row, col);

            // Keeps the last two digits of the zero-padded level: 5 gives "05", 12 gives "12" and
            // 123 gives "23".
            string lName = ("0" + level.ToString()).Substring(("0" + level.ToString()).Length - 2);

            string root = Path.Combine(cachePath, "_alllayers");
            string lFullPath = Path.Combine(root, "L" + lName);
            string bundle = Path.Combine(lFullPath, bName + ".bundle");
            string bundlx = Path.Combine(lFullPath, bName + ".bundlx");
            
            // A missing bundle gives an empty array, while a missing index file makes
            // GetBundleStartPos throw.
            if (!File.Exists(bundle))
                return new byte[] { };

            return GetImageFromBundle(GetBundleStartPos(config, row, col, bundlx), bundle);
        }

        private static long GetBundleStartPos(CacheInfo config, int row, int col, string bundlx)
        {
            if (!File.Exists(bundlx))
                throw new Exception("未找到切片文件" + bundlx);
            // Reduces row and column to their place inside the bundle. With PacketSize 128, row
            // 300 becomes 300 - 256 = 44.
            int newrow = config.CacheStorageInfo.PacketSize * (row / config.CacheStorageInfo.PacketSize);
            int newcol = config.CacheStorageInfo.PacketSize * (col / config.CacheStorageInfo.PacketSize);

            row -= newrow;
            col -= newcol;
            using FileStream fs = new FileStream(bundlx, FileMode.Open, FileAccess.Read);

            // The index has a 16-byte header followed by one 5-byte entry per tile, column by
            // column. With PacketSize 128, col 3 and row 44 are read at 16 + (3 × 128 + 44) × 5 =
            // 2156.
            fs.Seek(16 + (col * (config.CacheStorageInfo.PacketSize) + row) * 5, SeekOrigin.Begin);
            byte[] s = new byte[5];
            fs.Read(s, 0, s.Length);

            // The offset is a 5-byte little-endian number, summed as a long so that offsets of 2^31
            // and more come out right.
            long startPos = ((long)(s[4] & 0xFF)) * 256 * 256 * 256 * 256 + ((long)(s[3] & 0xFF)) * 256 * 256 * 256 + (s[2] & 0xFF) * 256 * 256 + (s[1] & 0xFF) * 256 + (s[0] & 0xFF);
            return startPos;
        }

        private static string GetBundleName(CacheInfo config, int row, int col)
        {
            int newrow = config.CacheStorageInfo.PacketSize * (row / config.CacheStorageInfo.PacketSize);
            int newcol = config.CacheStorageInfo.PacketSize * (col / config.CacheStorageInfo.PacketSize);

            // Lowercase hex, padded to at least four digits: bundle row 256 and column 0 give
            // R0100C0000. Longer numbers are kept in full.
            string uprownum = newrow.ToString("x");
            string upcolnum = newcol.ToString("x");
            if (uprownum.Length < 4)
            {
                uprownum = ("0000" + uprownum).Substring(("0000" + uprownum).Length - 4);
            }
            if (upcolnum.Length < 4)
            {
                upcolnum = ("0000" + upcolnum).Substring(("0000" + upcolnum).Length - 4);
            }
            string bName = string.Format("R{0}C{1}", uprownum, upcolnum);

            return bName;
        }

        private static byte[] GetImageFromBundle(long startPos, string bundle)
        {
            using FileStream fs = new FileStream(bundle, FileMode.Open, FileAccess.Read);
            fs.Seek(startPos, SeekOrigin.Begin);
            byte[] imgSize = new byte[4];
            fs.Read(imgSize, 0, imgSize.Length);
            // A little-endian 4-byte length. A length of 0 yields a zero-length array with no
            // further read.
            int imgSizeValue = (imgSize[3] & 0xFF) * 256 * 256 * 256 + (imgSize[2] & 0xFF) * 256 * 256 + (imgSize[1] & 0xFF) * 256 + (imgSize[0] & 0xFF);
            byte[] img = new byte[imgSizeValue];
            if (imgSizeValue != 0)
            {
                try
                {
                    // A read error gives an empty array, as an empty slot does, rather than a partly
                    // filled buffer.
                    fs.Read(img, 0, imgSizeValue);
                    fs.Close();
                }
                catch (Exception)
                {
                    return new byte[] { };
                }

            }
            return img;
        }

    }
}
