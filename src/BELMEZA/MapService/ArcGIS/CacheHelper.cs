/*
 * Serves ArcGIS tile cache images from disk. GetTiled reads the cache folder's conf.xml once per
 * path and keeps the parsed settings in a shared dictionary. It then picks a reader by the
 * configured storage format. Compact and CompactV2 caches go to their bundle readers with the
 * level already shifted by the offset. Any other format is read as one loose image file per tile
 * under _alllayers. The dictionary lives for the whole process, so edits to a conf.xml are not
 * seen after its first read.
 */
using System;
using System.Collections.Concurrent;
using System.IO;

namespace BELMEZA.MapService.ArcGIS
{
    public static class CacheHelper
    {

        /// <summary>
        /// Keyed by the full conf.xml path. Entries are only added, never replaced or removed.
        /// </summary>
        private static ConcurrentDictionary<string, CacheInfo> _CacheInfos = new ConcurrentDictionary<string, CacheInfo>();
        public static double START_SCALES = 5.909951861175001E8;
        public static double START_RESOLUTION = 5.909951861175001E8;

        private static CacheInfo ReadXmlConfig(string xmlPath)
        {
            // This check runs outside the lock while another thread may be adding, which the
            // concurrent dictionary allows; the check is repeated inside the lock before parsing.
            if (_CacheInfos.ContainsKey(xmlPath))
                return _CacheInfos[xmlPath];

            lock (_CacheInfos)
            {
                if (_CacheInfos.ContainsKey(xmlPath))
                    return _CacheInfos[xmlPath];

                var xmlString = File.ReadAllText(xmlPath);
                CacheInfo cacheInfo = new CacheInfoParse().Parse(xmlString);
                // Setting 0 here is what a null offset falls back to in GetTiled, so by default
                // the requested level is used unchanged.
                cacheInfo.Offset = 0;

                _CacheInfos.TryAdd(xmlPath, cacheInfo);
                return cacheInfo;
            }
        }

        /// <summary>
        /// 获取瓦片切片
        /// </summary>
        /// <param name="cachePath">切片目录</param>
        /// <param name="level"></param>
        /// <param name="row"></param>
        /// <param name="col"></param>
        /// <param name="offset">缓存级别偏移量</param>
        /// <returns></returns>
        public static byte[] GetTiled(string cachePath, int level, int row, int col, int? offset)
        {
            var config = ReadXmlConfig(Path.Combine(cachePath, "conf.xml"));

            if (!offset.HasValue)
                offset = config.Offset;

            if (config.CacheStorageInfo.StorageFormat == "esriMapCacheStorageModeCompact")
            {
                return ReadCompactCacheHelper.GetTiled(config, cachePath, level + offset.GetValueOrDefault(), row, col);
            }
            else if (config.CacheStorageInfo.StorageFormat == "esriMapCacheStorageModeCompactV2")
            {
                return ReadCompactV2CacheHelper.GetTiled(config, cachePath, level + offset.GetValueOrDefault(), row, col);
            }
            else
            {
                // Example: row 10 and col 255 at level 3 with no offset give
                // _alllayers\L03\R0000000A\C000000FF.png. Each hex number is padded to eight
                // digits and upper-cased.
                string r = "R" + Convert.ToString(row, 16).PadLeft(8, '0').ToUpper();
                string c = "C" + Convert.ToString(col, 16).PadLeft(8, '0').ToUpper();
                string l = "L" + (level + offset.GetValueOrDefault()).ToString("00");

                string tileFilePath = Path.Combine(cachePath, "_alllayers", l, r, c + ".png");

                // PNG is tried first. If neither file exists, File.ReadAllBytes throws
                // FileNotFoundException for the .jpg path.
                if (!File.Exists(tileFilePath))
                {
                    tileFilePath = Path.Combine(cachePath, "_alllayers", l, r, c + ".jpg");
                }

                return File.ReadAllBytes(tileFilePath);
            }
        }


    }
}
