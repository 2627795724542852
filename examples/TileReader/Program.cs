// Example for the BELMEZA library: reads one tile from an ArcGIS cache folder (the folder that holds conf.xml),
// by level, row and column, and, for a compact cache, by map coordinate, and prints its size.
//   dotnet run --project examples/TileReader -- <cache folder> <level> <row> <col> [x y]
using System;
using System.IO;
using BELMEZA.MapService.ArcGIS;

namespace TileReader
{
    static class Program
    {
        static void Main(string[] args)
        {
            string folder = args[0];
            int level = int.Parse(args[1]), row = int.Parse(args[2]), col = int.Parse(args[3]);
            byte[] tile = CacheHelper.GetTiled(folder, level, row, col, 0);
            Console.WriteLine("L" + level + " R" + row + " C" + col + ": " + tile.Length + " bytes");
            if (args.Length < 6)
            {
                return;
            }
            double x = double.Parse(args[4]), y = double.Parse(args[5]);
            CacheInfo config = new CacheInfoParse().Parse(File.ReadAllText(Path.Combine(folder, "conf.xml")));
            string format = config.CacheStorageInfo.StorageFormat;
            if (format == "esriMapCacheStorageModeCompact")
            {
                tile = ReadCompactCacheHelper.GetTiledByCoord(config, folder, level, x, y);
            }
            else if (format == "esriMapCacheStorageModeCompactV2")
            {
                tile = ReadCompactV2CacheHelper.GetTiledByCoord(config, folder, level, x, y);
            }
            else
            {
                Console.WriteLine("an exploded cache is read by level, row and column only");
                return;
            }
            Console.WriteLine("L" + level + " at (" + x + ", " + y + "): " + tile.Length + " bytes");
        }
    }
}
