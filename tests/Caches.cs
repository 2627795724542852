/*
 * Writes throwaway ArcGIS tile caches for the library tests. Conf gives the conf.xml text with the
 * storage format filled in. Write puts that file in a folder and stores the 300-byte Tile at level
 * 3, row 2565, column 300 in the exploded, compact or compact-v2 layout. The tests compare what
 * the readers return with Tile. They also turn OriginX, OriginY and Resolution into map
 * coordinates; these match the conf's tile origin and its level-3 resolution.
 */
using System;
using System.IO;
using System.Linq;

namespace Tests
{
    /// <summary>
    /// Builds small ArcGIS tile caches in the three storage formats, each holding one tile.
    /// </summary>
    static class Caches
    {
        public const string Exploded = "esriMapCacheStorageModeExploded";
        public const string Compact = "esriMapCacheStorageModeCompact";
        public const string CompactV2 = "esriMapCacheStorageModeCompactV2";
        public const int Level = 3, Row = 2565, Col = 300;
        public const double Resolution = 8.7989301959147531E-2, OriginX = -400, OriginY = 400;
        /// <summary>
        /// 300 known bytes (0 to 255, then 0 to 43 as the cast wraps), so a read-back can be
        /// compared byte for byte and its length differs from a tile size such as 256.
        /// </summary>
        public static readonly byte[] Tile = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();

        /// <summary>A conf.xml as ArcGIS writes it.</summary>
        public static string Conf(string storageFormat) => @"<?xml version=""1.0"" encoding=""utf-8"" ?>
<CacheInfo xsi:type='typens:CacheInfo' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xs='http://www.w3.org/2001/XMLSchema' xmlns:typens='http://www.esri.com/schemas/ArcGIS/10.1'>
  <TileCacheInfo xsi:type='typens:TileCacheInfo'>
    <SpatialReference xsi:type='typens:GeographicCoordinateSystem'>
      <WKT>GEOGCS[&quot;GCS_WGS_1984&quot;,DATUM[&quot;D_WGS_1984&quot;,SPHEROID[&quot;WGS_1984&quot;,6378137.0,298.257223563]],PRIMEM[&quot;Greenwich&quot;,0.0],UNIT[&quot;Degree&quot;,0.0174532925199433],AUTHORITY[&quot;EPSG&quot;,4326]]</WKT>
      <XOrigin>-400</XOrigin>
      <YOrigin>-400</YOrigin>
      <XYScale>11258999068426.24</XYScale>
      <ZOrigin>-100000</ZOrigin>
      <ZScale>10000</ZScale>
      <MOrigin>-100000</MOrigin>
      <MScale>10000</MScale>
      <XYTolerance>8.983152841195215e-09</XYTolerance>
      <ZTolerance>0.001</ZTolerance>
      <MTolerance>0.001</MTolerance>
      <HighPrecision>true</HighPrecision>
      <LeftLongitude>-180</LeftLongitude>
      <WKID>4326</WKID>
      <LatestWKID>4326</LatestWKID>
    </SpatialReference>
    <TileOrigin xsi:type='typens:PointN'>
      <X>-400</X>
      <Y>400</Y>
    </TileOrigin>
    <TileCols>256</TileCols>
    <TileRows>256</TileRows>
    <DPI>96</DPI>
    <PreciseDPI>96</PreciseDPI>
    <LODInfos xsi:type='typens:ArrayOfLODInfo'>
      <LODInfo xsi:type='typens:LODInfo'>
        <LevelID>2</LevelID>
        <Scale>73957190.948943675</Scale>
        <Resolution>0.17597860391829506</Resolution>
      </LODInfo>
      <LODInfo xsi:type='typens:LODInfo'>
        <Scale>1</Scale>
        <Resolution>1</Resolution>
      </LODInfo>
      <LODInfo xsi:type='typens:LODInfo'>
        <LevelID>3</LevelID>
        <Scale>3.6978595474481836E7</Scale>
        <Resolution>8.7989301959147531E-2</Resolution>
      </LODInfo>
    </LODInfos>
  </TileCacheInfo>
  <TileImageInfo xsi:type='typens:TileImageInfo'>
    <CacheTileFormat>PNG8</CacheTileFormat>
    <CompressionQuality>0</CompressionQuality>
    <Antialiasing>true</Antialiasing>
  </TileImageInfo>
  <CacheStorageInfo xsi:type='typens:CacheStorageInfo'>
    <StorageFormat>" + storageFormat + @"</StorageFormat>
    <PacketSize>128</PacketSize>
  </CacheStorageInfo>
</CacheInfo>";

        /// <summary>Writes a cache with Tile at Level, Row, Col into folder (a new one where null) and returns the folder.</summary>
        public static string Write(string storageFormat, string folder = null)
        {
            // Each call without a folder makes a new temporary folder named with the prefix
            // "cache", so tests don't share files; nothing here deletes it.
            folder = folder ?? Directory.CreateTempSubdirectory("cache").FullName;
            // L03 is level 3 as two decimal digits.
            string level = Path.Combine(folder, "_alllayers", "L03");
            Directory.CreateDirectory(level);
            File.WriteAllText(Path.Combine(folder, "conf.xml"), Conf(storageFormat));
            // For 2565 and 300 this gives inRow 5 and inCol 44; the bundle starts at row 2560
            // (0xA00) and column 256 (0x100), which is where the names R0a00C0100 and R0A00C0100
            // come from.
            int inRow = Row % 128, inCol = Col % 128;
            if (storageFormat == Compact)
            {
                // .bundlx: 16-byte header, then 5-byte offsets by column; .bundle: 60-byte header, then length and data.
                byte[] index = new byte[16 + 128 * 128 * 5 + 16];
                // Entry for column 44, row 5 is at 16 + (44 * 128 + 5) * 5 = 28201; the int 60
                // fills the slot's low four bytes (little-endian) and the fifth stays zero.
                BitConverter.GetBytes(60).CopyTo(index, 16 + (inCol * 128 + inRow) * 5);
                File.WriteAllBytes(Path.Combine(level, "R0a00C0100.bundlx"), index);
                // Sixty zero bytes, the length 300 as four bytes, then the tile, so offset 60
                // points at the length.
                File.WriteAllBytes(Path.Combine(level, "R0a00C0100.bundle"), new byte[60].Concat(BitConverter.GetBytes(Tile.Length)).Concat(Tile).ToArray());
            }
            else if (storageFormat == CompactV2)
            {
                // 64-byte header, then 8-byte entries by row holding the data's offset; the length stands before the data.
                int data = 64 + 128 * 128 * 8 + 4;
                // data is 64 + 131072 + 4 = 131140, so the file is 131440 bytes long.
                byte[] bundle = new byte[data + Tile.Length];
                // The entry for row 5, column 44 is at 64 + (5 * 128 + 44) * 8 = 5536, and it
                // holds 131140, the offset of the data itself rather than of the length.
                BitConverter.GetBytes(data).CopyTo(bundle, 64 + (inRow * 128 + inCol) * 8);
                // The length 300 goes in the four bytes at 131136, just before the data.
                BitConverter.GetBytes(Tile.Length).CopyTo(bundle, data - 4);
                Tile.CopyTo(bundle, data);
                // This name has upper-case hex and the compact one lower-case; on a case-sensitive
                // file system each reader finds only the spelling it asks for.
                File.WriteAllBytes(Path.Combine(level, "R0A00C0100.bundle"), bundle);
            }
            else
            {
                // Exploded names are R plus the row and C plus the column, each as 8 hex digits:
                // 2565 is A05 and 300 is 12C.
                Directory.CreateDirectory(Path.Combine(level, "R00000A05"));
                File.WriteAllBytes(Path.Combine(level, "R00000A05", "C0000012C.png"), Tile);
            }
            return folder;
        }
    }
}
