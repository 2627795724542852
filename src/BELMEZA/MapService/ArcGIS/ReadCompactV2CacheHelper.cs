/*
 * Reads tiles from an ArcGIS compact cache of the second layout, where each .bundle file holds its
 * own index. GetTiled builds the bundle path from the tile's bundle-aligned row and column.
 * GetImageFromBundle looks up the tile's index entry, reads the 4-byte length stored just before
 * the image, and then reads the image bytes. GetTiledByCoord first converts a map coordinate to a
 * row and column, the same way as the first compact reader.
 */
using System;
using System.IO;
using System.Linq;

namespace BELMEZA.MapService.ArcGIS
{
    public static class ReadCompactV2CacheHelper
    {
        public static byte[] GetTiledByCoord(CacheInfo config, string cachePath, int level, double x, double y)
        {
            // Single throws unless exactly one LOD has this LevelID. Rows count downward from the
            // origin's Y, and negative results are clamped to 0.
            double resolution = config.TileCacheInfo.LODInfos.Single(tr => tr.LevelID == level).Resolution;

            int col = (int)((x - config.TileCacheInfo.TileOrigin.X) / (resolution * config.TileCacheInfo.TileCols));
            int row = (int)((config.TileCacheInfo.TileOrigin.Y - y) / (resolution * config.TileCacheInfo.TileRows));
            col = col < 0 ? 0 : col;
            row = row < 0 ? 0 : row;

            return GetTiled(config, cachePath, level, row, col);
        }

        public static byte[] GetTiled(CacheInfo config, string cachePath, int level, int row, int col)
        {
            string bName = GetBundleName(config, row, col);

            // Uses the same two-digit level folder rule as the first compact reader, so 5 gives
            // L05 and 123 gives L23.
            string lName = ("0" + level.ToString()).Substring(("0" + level.ToString()).Length - 2);

            string root = Path.Combine(cachePath, "_alllayers");
            string lFullPath = Path.Combine(root, "L" + lName);
            string bundle = Path.Combine(lFullPath, bName + ".bundle");
           
            return GetImageFromBundle(config, row, col, bundle);
        }

        /// <summary>
        /// A missing bundle throws here, whereas the first compact reader returns an empty array in
        /// that case.
        /// </summary>
        private static byte[] GetImageFromBundle(CacheInfo config, int row, int col,  string bundle)
        {
            // In this format there is no separate index file; the index sits in the .bundle.
            if (!File.Exists(bundle))
                throw new Exception("未找到切片文件" + bundle);
            // Reduces row and column to their place inside the bundle; afterwards both are below
            // PacketSize.
            int newrow = config.CacheStorageInfo.PacketSize * (row / config.CacheStorageInfo.PacketSize);
            int newcol = config.CacheStorageInfo.PacketSize * (col / config.CacheStorageInfo.PacketSize);

            row -= newrow;
            col -= newcol;
                     
            using FileStream fs = new FileStream(bundle, FileMode.Open, FileAccess.Read);

            // Because row and col are already below PacketSize, tempRow and tempCol are 0 and seek
            // is PacketSize × row + col, which indexes row by row. With PacketSize 128, row 44 and
            // col 3 give seek 5635 and a read position of 64 + 5635 × 8 = 45144.
            int tempRow = config.CacheStorageInfo.PacketSize * (row / config.CacheStorageInfo.PacketSize);
            int tempCol = config.CacheStorageInfo.PacketSize * (col / config.CacheStorageInfo.PacketSize);
            int seek = (config.CacheStorageInfo.PacketSize * (row - tempRow) + (col - tempCol));
            fs.Seek(64 + seek * 8, SeekOrigin.Begin);

            byte[] offsetBytes = new byte[4];
            // Only the low four bytes of the 8-byte entry are read, as a little-endian offset.
            fs.Read(offsetBytes, 0, 4);

            // The entry points at the image bytes, so stepping back 4 lands on the length stored
            // just before them.
            long startPos = (offsetBytes[0] & 0xFF) + ((offsetBytes[1] & 0xFF) * 256L) + ((offsetBytes[2] & 0xFF) * 65536L) + ((offsetBytes[3] & 0xFF) * 16777216L) - 4;
          
            fs.Seek(startPos, SeekOrigin.Begin);
            byte[] lengthBytes = new byte[4];
            fs.Read(lengthBytes, 0, 4);
            int imageLength = (lengthBytes[0] & 0xFF) + ((lengthBytes[1] & 0xFF) * 256) + ((lengthBytes[2] & 0xFF) * 65536) + ((lengthBytes[3] & 0xFF) * 16777216);
           
            byte[] buffer = new byte[imageLength];
            // A zero length returns an empty array with no further read.
            if (imageLength > 0)
                fs.Read(buffer, 0, buffer.Length);
            fs.Close();
            return buffer;
        }

        private static string GetBundleName(CacheInfo config, int row, int col)
        {
            int newrow = config.CacheStorageInfo.PacketSize * (row / config.CacheStorageInfo.PacketSize);
            int newcol = config.CacheStorageInfo.PacketSize * (col / config.CacheStorageInfo.PacketSize);

            // Uppercase hex, padded to at least four digits: bundle row 256 and column 2560 give
            // R0100C0A00.
            string uprownum = newrow.ToString("X");
            string upcolnum = newcol.ToString("X");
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

        /// <summary>
        /// Reads a 4-byte little-endian length at startPos and then that many bytes. A read error
        /// gives an empty array.
        /// </summary>
        private static byte[] GetImageFromBundle(int startPos, string bundle)
        {
            using FileStream fs = new FileStream(bundle, FileMode.Open, FileAccess.Read);
            fs.Seek(startPos, SeekOrigin.Begin);
            byte[] imgSize = new byte[4];
            fs.Read(imgSize, 0, imgSize.Length);
            int imgSizeValue = (imgSize[3] & 0xFF) * 256 * 256 * 256 + (imgSize[2] & 0xFF) * 256 * 256 + (imgSize[1] & 0xFF) * 256 + (imgSize[0] & 0xFF);
            byte[] img = new byte[imgSizeValue];
            if (imgSizeValue != 0)
            {
                try
                {
                    fs.Read(img, 0, imgSizeValue);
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
