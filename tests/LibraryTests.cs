/*
 * Pins down the BELMEZA conversion extensions and the ArcGIS cache readers. Text is read as a
 * number with any fraction cut off, a cap is applied when one is given, and the given default
 * comes back when the text fails. Dates that fail give 1 January 1900. Lists join with a
 * separator, and SQL text and long strings are filtered or cut. conf.xml parsing and tile lookup
 * run against caches that Caches writes, with each folder's config parsed again by Config. One
 * test switches the current culture to German and puts it back in finally.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BELMEZA.Core.Extension;
using BELMEZA.MapService.ArcGIS;
using Xunit;

namespace Tests
{
    public class LibraryTests
    {
        [Fact]
        public void NumbersDropLeadingZerosAndTruncateFractions()
        {
            Assert.Equal(7, "007".ToInt32());
            // "000" is a valid zero, so the default 5 is not used.
            Assert.Equal(0, "000".ToInt32(5));
            Assert.Equal(5, "0.5".ToDecimal(0m) * 10);
            Assert.Equal(12, "12.9".ToInt32());
            // The fraction is cut toward zero: -12.9 gives -12, not -13.
            Assert.Equal(-12, "-12.9".ToInt32());
            // Spaces around the number are accepted.
            Assert.Equal(12L, " 12.9 ".ToInt64());
            Assert.Equal((ushort)12, "12.9".ToUInt16());
        }

        [Fact]
        public void NumbersStopAtTheCap()
        {
            // The second argument is a cap: 5000 gives 100, not the default 0.
            Assert.Equal(100, "5000".ToInt32(0, 100));
            Assert.Equal(100L, "5000".ToInt64(0, 100L));
            Assert.Equal((ushort)100, "5000".ToUInt16((ushort)0, (ushort)100));
            // With one argument it is the default, and 80 is in range, so 80 comes back.
            Assert.Equal((ushort)80, "80".ToUInt16((ushort)5));
        }

        [Fact]
        public void NumbersOutOfRangeOrNotNumbersGiveTheDefault()
        {
            // Both values are below int.MinValue (-2147483648), so the default comes back rather
            // than a clamped or wrapped value.
            Assert.Equal(-1, "-99999999999".ToInt32(-1));
            Assert.Equal(-1, "-3000000000".ToInt32(-1));
            Assert.Equal(-1, "abc".ToInt32(-1));
            Assert.Equal(-1, ((object)null).ToInt32(-1));
            // Exponent notation is not read as a number.
            Assert.Equal(-1L, "1e5".ToInt64(-1L));
            Assert.Equal((ushort)5, "-1".ToUInt16((ushort)5));
            // ConvertToInt gives the default for "1.5", where ToInt32 would cut "12.9" to 12.
            Assert.Equal(3, "1.5".ConvertToInt(3));
            Assert.Equal(2.5d, "x".ToDouble(2.5d));
            Assert.Equal(1.5m, "x".ToDecimal(1.5m));
        }

        [Fact]
        public void BooleansAndBytes()
        {
            Assert.True("1".ToBool());
            Assert.True("TRUE".ToBool());
            // "yes" gives false even with true as the default, while null (next line) does give
            // the default.
            Assert.False("yes".ToBool(true));
            Assert.True(((object)null).ToBool(true));
            // ConvertToBool refuses "1", which ToBool reads as true.
            Assert.False("1".ConvertToBool(false));
            Assert.Equal((byte)255, "255".ToByte());
            Assert.Equal((byte)12, "12.7".ToByte());
            // 256 is above byte's 255 and -1 is below 0, so both give the default 9.
            Assert.Equal((byte)9, "256".ToByte(9));
            Assert.Equal((byte)9, "-1".ToByte(9));
        }

        [Fact]
        public void DatesFallBackTo1900()
        {
            Assert.Equal(new DateTime(2020, 5, 17), "20200517".ToDate("yyyyMMdd"));
            // Month 13 does not parse with this format, so 1900-01-01 comes back.
            Assert.Equal(new DateTime(1900, 1, 1), "2020-13-45".ToDate("yyyy-MM-dd"));
            Assert.Equal(new DateTime(1900, 1, 1), ((object)"not a date").ToDate());
            Assert.Equal(new DateTime(1900, 1, 1), ((object)null).ToDate());
        }

        [Fact]
        public void ListsJoinWithTheSeparator()
        {
            Assert.Equal("1,2,3", new List<int> { 1, 2, 3 }.ConvertToSplitString());
            Assert.Equal("1|2", new List<int> { 1, 2 }.ConvertToSplitString("|"));
            Assert.Equal("", new List<int>().ConvertToSplitString());
            // A null list gives an empty string, as an empty one does.
            Assert.Equal("", ((List<int>)null).ConvertToSplitString());
        }

        [Fact]
        public void FilterSqlAndCutString()
        {
            // The semicolon is dropped, the parentheses become full-width ones, and "0x1" gets a
            // space after the 0.
            Assert.Equal("ab（0 x1）", "a;b(0x1)".FilterSql());
            // Each single quote is doubled, and the "--" is left as it is.
            Assert.Equal("O''Brien'' --", "O'Brien' --".FilterSql());
            Assert.Equal("", ((string)null).FilterSql());
            // Three characters are kept and "..." is added unless the second argument is false; a
            // string of exactly three is left whole.
            Assert.Equal("abc...", "abcdef".CutString(3));
            Assert.Equal("abc", "abcdef".CutString(3, false));
            Assert.Equal("abc", "abc".CutString(3));
        }

        [Fact]
        public void ParseReadsAnArcGisConf()
        {
            // The conf holds three LODInfo entries, and the one with no LevelID is missing from
            // the parsed list. That leaves levels 2 and 3, with level 3 at index 1.
            CacheInfo info = new CacheInfoParse().Parse(Caches.Conf(Caches.CompactV2));
            TileCacheInfo tiles = info.TileCacheInfo;
            Assert.Equal(4326, tiles.SpatialReference.WKID);
            Assert.StartsWith("GEOGCS[\"GCS_WGS_1984\"", tiles.SpatialReference.WKT);
            Assert.True(tiles.SpatialReference.HighPrecision);
            Assert.Equal(-400m, tiles.SpatialReference.XOrigin);
            Assert.Equal(8.983152841195215e-09, (double)tiles.SpatialReference.XYTolerance, 15);
            Assert.Equal(-400, tiles.TileOrigin.X);
            // The tile origin's Y is +400, unlike the spatial reference's YOrigin of -400, so the
            // two are read separately.
            Assert.Equal(400, tiles.TileOrigin.Y);
            Assert.Equal(256, tiles.TileCols);
            Assert.Equal(256, tiles.TileRows);
            Assert.Equal(96, tiles.DPI);
            Assert.Equal(new uint[] { 2, 3 }, tiles.LODInfos.Select(l => l.LevelID));
            Assert.Equal(0.17597860391829506, tiles.LODInfos[0].Resolution, 12);
            Assert.Equal(36978595.474481836, tiles.LODInfos[1].Scale, 6);
            Assert.Equal(Caches.Resolution, tiles.LODInfos[1].Resolution, 12);
            Assert.Equal(TileImageInfo.ImageServiceImageFormat.PNG8, info.TileImageInfo.CacheTileFormat);
            Assert.Equal(Caches.CompactV2, info.CacheStorageInfo.StorageFormat);
            Assert.Equal(128, info.CacheStorageInfo.PacketSize);
            // Truncated XML gives null rather than an exception.
            Assert.Null(new CacheInfoParse().Parse("<CacheInfo><TileCacheInfo>"));
        }

        [Fact]
        public void DotDecimalsReadTheSameUnderACommaDecimalCulture()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // de-DE uses a comma as its decimal separator, so these checks show the dot-decimal
            // text is read the same whatever the current culture is.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(12, "12.9".ToInt32());
                Assert.Equal(0.5m, "0.5".ToDecimal(0m));
                // The tile origin's X is changed to -400.5 so that a fraction has to be parsed
                // under the comma culture.
                TileCacheInfo tiles = new CacheInfoParse().Parse(Caches.Conf(Caches.CompactV2).Replace("<X>-400<", "<X>-400.5<")).TileCacheInfo;
                Assert.Equal(-400.5, tiles.TileOrigin.X);
                Assert.Equal(0.17597860391829506, tiles.LODInfos[0].Resolution, 12);
                Assert.Equal(Caches.Resolution, tiles.LODInfos[1].Resolution, 12);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Theory]
        [InlineData(Caches.Exploded)]
        [InlineData(Caches.Compact)]
        [InlineData(Caches.CompactV2)]
        public void GetTiledReadsEachStorageFormat(string storageFormat)
        {
            string cache = Caches.Write(storageFormat);
            // With null as the last argument, the tile is looked up at level 3 as given.
            Assert.Equal(Caches.Tile, CacheHelper.GetTiled(cache, Caches.Level, Caches.Row, Caches.Col, null));
            // Only L03 is on disk, so level 2 with 1 as the last argument must reach level 3 to
            // return the tile.
            Assert.Equal(Caches.Tile, CacheHelper.GetTiled(cache, Caches.Level - 1, Caches.Row, Caches.Col, 1));
        }

        [Fact]
        public void GetTiledByCoordFindsTheTileUnderAPoint()
        {
            // The +0.5 puts the point at the tile's centre, about 22.5 map units (256 ×
            // Resolution) from each edge. That gives x ≈ -400 + 76928 × 0.08799 ≈ 6368.8 and y ≈
            // 400 − 656768 × 0.08799 ≈ -57388.6.
            double x = Caches.OriginX + (Caches.Col + 0.5) * 256 * Caches.Resolution;
            double y = Caches.OriginY - (Caches.Row + 0.5) * 256 * Caches.Resolution;
            string compact = Caches.Write(Caches.Compact), compactV2 = Caches.Write(Caches.CompactV2);
            Assert.Equal(Caches.Tile, ReadCompactCacheHelper.GetTiledByCoord(Config(compact), compact, Caches.Level, x, y));
            Assert.Equal(Caches.Tile, ReadCompactV2CacheHelper.GetTiledByCoord(Config(compactV2), compactV2, Caches.Level, x, y));
        }

        [Fact]
        public void MissingBundleIsEmptyForCompactAndAnErrorForCompactV2()
        {
            string compact = Caches.Write(Caches.Compact), compactV2 = Caches.Write(Caches.CompactV2);
            // Row 0, column 0 fall in bundle R0000C0000, which was never written. The compact
            // reader then gives an empty array, and the compact-v2 reader throws.
            Assert.Empty(ReadCompactCacheHelper.GetTiled(Config(compact), compact, Caches.Level, 0, 0));
            Assert.ThrowsAny<Exception>(() => ReadCompactV2CacheHelper.GetTiled(Config(compactV2), compactV2, Caches.Level, 0, 0));
        }

        /// <summary>
        /// Parses the conf.xml that Caches.Write put in the folder.
        /// </summary>
        static CacheInfo Config(string cache) => new CacheInfoParse().Parse(File.ReadAllText(Path.Combine(cache, "conf.xml")));
    }
}
