/*
 * Turns the text of an ArcGIS cache conf.xml into a CacheInfo object graph. Parse scans the whole
 * document with one forward-only XmlReader and hands each TileCacheInfo, TileImageInfo or
 * CacheStorageInfo element to its own method. Those methods walk a ReadSubtree view of their
 * element and call further parsers for nested elements. Every parser reads leaf values through
 * ReadElementContent on the same shared reader, so each call moves that reader past the element it
 * consumed and the enclosing loop resumes at the next sibling. Any exception during the walk makes
 * Parse return null instead of a partial result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using BELMEZA.Core.Extension;

namespace BELMEZA.MapService.ArcGIS
{
    /// <summary>
    /// 瓦片缓存信息解析类
    /// </summary>
    public class CacheInfoParse
    {
        /// <summary>
        /// 解析缓存配置信息
        /// </summary>
        /// <param name="configXmlString"></param>
        /// <returns></returns>
        public CacheInfo Parse(string configXmlString)
        {
            // The catch below swallows every exception, including malformed XML and number
            // conversion errors, so callers see only a null return.
            try
            {
                CacheInfo cacheInfo = new CacheInfo();

                XmlReader reader = XmlReader.Create(new StringReader(configXmlString));

                while (reader.Read())
                {
                    // IsStartElement first moves to the next content node and then tests for a
                    // start tag; anything else is passed over.
                    if (!reader.IsStartElement())
                        continue;
                    // Each test repeats IsStartElement because a sub-parser that has just run
                    // leaves the reader on that element's end tag, and the fresh check stops a
                    // later branch from firing on it. Names match case-insensitively, and a
                    // repeated section overwrites the earlier result.
                    if (reader.IsStartElement() && string.Equals(reader.LocalName, "TileCacheInfo", StringComparison.OrdinalIgnoreCase))
                        cacheInfo.TileCacheInfo = ParseTileCacheInfo(reader);
                    if (reader.IsStartElement() && string.Equals(reader.LocalName, "TileImageInfo", StringComparison.OrdinalIgnoreCase))
                        cacheInfo.TileImageInfo = ParseTileImageInfo(reader);
                    if (reader.IsStartElement() && string.Equals(reader.LocalName, "CacheStorageInfo", StringComparison.OrdinalIgnoreCase))
                        cacheInfo.CacheStorageInfo = ParseCacheStorageInfo(reader);
                }
                // Sections absent from the XML are left null on the returned object.
                return cacheInfo;
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// 解析TileCacheInfo节点
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        private TileCacheInfo ParseTileCacheInfo(XmlReader reader)
        {
            // Child values are read through the outer reader, which stands on the same node as
            // tileCacheReader. When a child parser finishes, the next Read of the subtree reader
            // continues after that child's end tag. Matching is case-insensitive and unknown
            // children are ignored. Absent numeric fields stay 0 and absent object fields stay
            // null.
            TileCacheInfo info = new TileCacheInfo();

            // ReadSubtree gives a reader limited to this element. Disposing it at the end of the
            // using block leaves the outer reader on the TileCacheInfo end tag, which Parse relies
            // on to skip its later branches.
            using (XmlReader tileCacheReader = reader.ReadSubtree())
            {
                while (tileCacheReader.Read())
                {
                    if (!tileCacheReader.IsStartElement())
                        continue;

                    // SpatialReference, TileOrigin and LODInfos pass the outer reader to parsers
                    // that open their own subtree, nested inside this one.
                    if (string.Equals(tileCacheReader.LocalName, "SpatialReference", StringComparison.OrdinalIgnoreCase))
                        info.SpatialReference = ParseSpatialReference(reader);
                    else if (string.Equals(tileCacheReader.LocalName, "TileOrigin", StringComparison.OrdinalIgnoreCase))
                        info.TileOrigin = ParseTileOrigin(reader);
                    else if (string.Equals(tileCacheReader.LocalName, "TileCols", StringComparison.OrdinalIgnoreCase))
                        info.TileCols = ReadElementContent(reader).ToInt32();
                    else if (string.Equals(tileCacheReader.LocalName, "TileRows", StringComparison.OrdinalIgnoreCase))
                        info.TileRows = ReadElementContent(reader).ToInt32();
                    else if (string.Equals(tileCacheReader.LocalName, "DPI", StringComparison.OrdinalIgnoreCase))
                        info.DPI = ReadElementContent(reader).ToInt32();
                    else if (string.Equals(tileCacheReader.LocalName, "LODInfos", StringComparison.OrdinalIgnoreCase))
                        info.LODInfos = ParseLODInfos(reader);
                }
            }

            return info;
        }

        /// <summary>
        /// 解析LODInfos节点
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        private List<LODInfo> ParseLODInfos(XmlReader reader)
        {
            // Collects LODInfo children in document order. An LODInfos element with no usable
            // children gives an empty list, not null.
            List<LODInfo> list = new List<LODInfo>();

            using (XmlReader lodinfosReader = reader.ReadSubtree())
            {
                while (lodinfosReader.Read())
                {
                    if (!lodinfosReader.IsStartElement())
                        continue;

                    // Only LODInfo children are parsed; other elements inside LODInfos are
                    // skipped.
                    if (string.Equals(lodinfosReader.LocalName, "LODInfo", StringComparison.OrdinalIgnoreCase))
                    {
                        // A null result means the entry had no LevelID. It is dropped rather than
                        // added to the list.
                        LODInfo info = ParseLodInfo(reader);
                        if (info != null)
                            list.Add(info);
                    }
                }
            }

            return list;
        }


        /// <summary>
        /// 解析LODInfo节点
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        private LODInfo ParseLodInfo(XmlReader reader)
        {
            LODInfo info = new LODInfo();
            // uint.MaxValue marks that no LevelID was seen. If it survives the loop, the entry is
            // discarded below. A LevelID of -1 casts to uint.MaxValue and is dropped as well.
            info.LevelID = uint.MaxValue;

            using (XmlReader lodinfoReader = reader.ReadSubtree())
            {
                while (lodinfoReader.Read())
                {
                    if (!lodinfoReader.IsStartElement())
                        continue;
                    if (string.Equals(lodinfoReader.LocalName, "LevelID", StringComparison.OrdinalIgnoreCase))
                    {
                        info.LevelID = (uint)ReadElementContent(reader).ToInt32();
                        continue;
                    }

                    if (string.Equals(lodinfoReader.LocalName, "Scale", StringComparison.OrdinalIgnoreCase))
                    {
                        info.Scale = ToDouble(ReadElementContent(reader));
                        continue;
                    }

                    if (string.Equals(lodinfoReader.LocalName, "Resolution", StringComparison.OrdinalIgnoreCase))
                    {
                        string val = ReadElementContent(reader);
                        info.Resolution = ToDouble(val);
                        continue;
                    }
                }
            }
            // A level without a LevelID could not be found by the LevelID lookups in the compact
            // readers, so it is left out.
            if (info.LevelID == uint.MaxValue)
                return null;
            return info;

        }

        /// <summary>
        /// 转换为double类型
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        private double ToDouble(string val)
        {
            double result;
            // Example: "5.9E8" splits into "5.9" and "8", giving 5.9 × 10^8 = 590000000. A
            // lowercase e is handled too, because the text is upper-cased before the split. Text
            // without an E is parsed directly.
            if (val.ToUpper().Contains("E"))
            {
                // double.Parse uses the invariant culture, so "0.5" reads the same under any
                // locale.
                result = double.Parse(val.ToUpper().Split('E')[0], System.Globalization.CultureInfo.InvariantCulture);
                int pow = val.ToUpper().Split('E')[1].ToInt32();
                result *= Math.Pow(10, pow);
            }
            else
                result = double.Parse(val, System.Globalization.CultureInfo.InvariantCulture);
            return result;
        }

        /// <summary>
        /// 转换为decimal类型
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        private decimal ToDecimal(string val)
        {
            // Goes through double, so a decimal here has at most double precision. A value beyond
            // decimal's range, such as 1E30, makes the cast throw OverflowException, and Parse
            // then returns null.
            return (decimal)ToDouble(val);
        }

        /// <summary>
        /// 解析TileOrigin
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        private Point ParseTileOrigin(XmlReader reader)
        {
            // Element names here match case-sensitively, so only X and Y are read. Any other child
            // is skipped, and an absent one leaves its coordinate at 0. The compact readers count
            // columns rightward from X and rows downward from Y, so this point is the grid's
            // top-left corner.
            Point point = new Point();
            using (XmlReader tileOriginReader = reader.ReadSubtree())
            {
                while (tileOriginReader.Read())
                {
                    if (!tileOriginReader.IsStartElement())
                        continue;
                    switch (tileOriginReader.LocalName)
                    {
                        case "X":
                            point.X = double.Parse(ReadElementContent(reader), System.Globalization.CultureInfo.InvariantCulture);
                            break;
                        case "Y":
                            point.Y = double.Parse(ReadElementContent(reader), System.Globalization.CultureInfo.InvariantCulture);
                            break;
                    }

                }
            }
            return point;
        }

        /// <summary>
        /// 解析SpatialReference节点
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        private SpatialReference ParseSpatialReference(XmlReader reader)
        {
            // Names match case-sensitively against the switch below. Unknown children are passed
            // over, and missing ones keep their default values. Every numeric field except WKID
            // goes through ToDecimal.
            SpatialReference spatialReference = new SpatialReference();
            using (XmlReader spatialReader = reader.ReadSubtree())
            {
                while (spatialReader.Read())
                {
                    if (!spatialReader.IsStartElement())
                        continue;
                    string name = spatialReader.LocalName;
                    switch (name)
                    {
                        case "WKT":
                            string wkt = ReadElementContent(reader);
                            spatialReference.WKT = wkt;
                            break;
                        case "XOrigin":
                            {
                                string val = ReadElementContent(reader);
                                spatialReference.XOrigin = ToDecimal(val);
                                break;
                            }

                        case "YOrigin":
                            {
                                string val = ReadElementContent(reader);
                                spatialReference.YOrigin = ToDecimal(val);
                                break;
                            }

                        case "XYScale":
                            {
                                string val = ReadElementContent(reader);
                                spatialReference.XYScale = ToDecimal(val);
                                break;
                            }

                        case "ZOrigin":
                            {
                                string val = ReadElementContent(reader);
                                spatialReference.ZOrigin = ToDecimal(val);
                                break;
                            }

                        case "ZScale":
                            {
                                string val = ReadElementContent(reader);
                                spatialReference.ZScale = ToDecimal(val);
                                break;
                            }

                        case "MOrigin":
                            {
                                string val = ReadElementContent(reader);
                                spatialReference.MOrigin = ToDecimal(val);
                                break;
                            }

                        case "MScale":
                            {
                                string val = ReadElementContent(reader);
                                spatialReference.MScale = ToDecimal(val);
                                break;
                            }

                        case "XYTolerance":
                            {
                                string val = ReadElementContent(reader);
                                spatialReference.XYTolerance = ToDecimal(val);
                                break;
                            }

                        case "ZTolerance":
                            {
                                string val = ReadElementContent(reader);
                                spatialReference.ZTolerance = ToDecimal(val);
                                break;
                            }

                        case "MTolerance":
                            {
                                string val = ReadElementContent(reader);
                                spatialReference.MTolerance = ToDecimal(val);
                                break;
                            }

                        case "HighPrecision":
                            {
                                string val = ReadElementContent(reader);
                                spatialReference.HighPrecision = val.ToBool(false);
                                break;
                            }

                        case "LeftLongitude":
                            {
                                string val = ReadElementContent(reader);
                                spatialReference.LeftLongitude = ToDecimal(val);
                                break;
                            }

                        case "WKID":
                            {
                                string val = ReadElementContent(reader);
                                spatialReference.WKID = val.ToInt32();
                                break;
                            }

                    }

                }
            }

            return spatialReference;
        }

        /// <summary>
        /// 读取元素内容
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        private string ReadElementContent(XmlReader reader)
        {
            // Works only when the reader stands on a start tag; otherwise it returns null without
            // moving. It opens a subtree, advances the outer reader once onto the first child node
            // and returns that node's Value, so <Scale>2000</Scale> gives "2000". Disposing the
            // subtree reader then puts the outer reader on the element's end tag. This is how
            // every caller's loop gets past the value it just read.
            if (reader.NodeType == XmlNodeType.Element)
            {
                using (XmlReader subTreeReader = reader.ReadSubtree())
                {
                    if (reader.Read())
                        return reader.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// 解析TileImageInfo节点
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        private TileImageInfo ParseTileImageInfo(XmlReader reader)
        {
            // Only CacheTileFormat is read. Its text is compared case-sensitively, and any value
            // not matched below becomes JPG.
            TileImageInfo info = new TileImageInfo();
            using (XmlReader tileImageReader = reader.ReadSubtree())
            {
                while (tileImageReader.Read())
                {
                    if (!tileImageReader.IsStartElement())
                        continue;

                    if (string.Equals(tileImageReader.LocalName, "CacheTileFormat", StringComparison.OrdinalIgnoreCase))
                    {
                        string type = this.ReadElementContent(reader);
                        if (string.Equals(type, "PNG8"))
                            info.CacheTileFormat = TileImageInfo.ImageServiceImageFormat.PNG8;
                        else if (string.Equals(type, "PNG24"))
                            info.CacheTileFormat = TileImageInfo.ImageServiceImageFormat.PNG24;
                        else if (string.Equals(type, "PNG32"))
                            info.CacheTileFormat = TileImageInfo.ImageServiceImageFormat.PNG24;
                        else if (string.Equals(type, "JPGPNG"))
                            info.CacheTileFormat = TileImageInfo.ImageServiceImageFormat.JPGPNG;
                        else
                            info.CacheTileFormat = TileImageInfo.ImageServiceImageFormat.JPG;
                    }

                }
            }
            return info;
        }

        /// <summary>
        /// 解析CacheStorageInfo节点
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        private CacheStorageInfo ParseCacheStorageInfo(XmlReader reader)
        {
            // StorageFormat is kept as raw text for CacheHelper to compare. PacketSize is read as
            // an integer, and both compact readers use it as the edge length of a bundle.
            CacheStorageInfo info = new CacheStorageInfo();
            using (XmlReader cacheStorageReader = reader.ReadSubtree())
            {
                while (cacheStorageReader.Read())
                {
                    if (!cacheStorageReader.IsStartElement())
                        continue;

                    if (string.Equals(cacheStorageReader.LocalName, "StorageFormat", StringComparison.OrdinalIgnoreCase))
                    {
                        string val = this.ReadElementContent(reader);
                        info.StorageFormat = val;
                    }
                    else if (string.Equals(cacheStorageReader.LocalName, "PacketSize", StringComparison.OrdinalIgnoreCase))
                    {
                        string val = this.ReadElementContent(reader);
                        info.PacketSize = val.ToInt32();
                    }
                }
            }
            return info;
        }
    }

    /// <summary>
    /// 坐标点
    /// </summary>
    public class Point
    {
        public double X { get; set; }
        public double Y { get; set; }
    }


    /// <summary>
    /// 缓存配置信息
    /// </summary>
    public class CacheInfo
    {
        /// <summary>
        /// 瓦片缓存信息
        /// </summary>
        public TileCacheInfo TileCacheInfo { get; set; }

        /// <summary>
        /// 瓦片图片信息
        /// </summary>
        public TileImageInfo TileImageInfo { get; set; }

        /// <summary>
        /// 瓦片打包信息
        /// </summary>
        public CacheStorageInfo CacheStorageInfo { get; set; }

        /// <summary>
        /// 缓存级别偏移量
        /// </summary>
        public int? Offset { get; set; }
    }

    /// <summary>
    /// 瓦片缓存信息
    /// </summary>
    public class TileCacheInfo
    {

        /// <summary>
        /// 瓦片缓存空间参考系
        /// </summary>
        public SpatialReference SpatialReference { get; set; }

        /// <summary>
        /// 图块原点
        /// </summary>
        public Point TileOrigin { get; set; }

        /// <summary>
        /// 图块列数
        /// </summary>
        public int TileCols { get; set; }

        /// <summary>
        /// 图块行数
        ///  </summary>
        public int TileRows { get; set; }

        /// <summary>
        /// 地图显示的DPI
        /// </summary>
        public int DPI { get; set; }

        /// <summary>
        /// 缓存比例尺级别信息列表
        /// </summary>
        public List<LODInfo> LODInfos { get; set; }
    }

    /// <summary>
    /// 空间参考系
    /// </summary>
    public class SpatialReference
    {
        /// <summary>
        /// 由空间参考系统标识符表示的空间参考系定义　
        /// </summary>
        public string WKT { get; set; }

        /// <summary>
        /// Like each decimal field below, this is filled from the child element of the same name
        /// through ToDecimal, so the value passes through a double first.
        /// </summary>
        public decimal XOrigin { get; set; }

        public decimal YOrigin { get; set; }

        public decimal XYScale { get; set; }

        public decimal ZOrigin { get; set; }

        public decimal ZScale { get; set; }

        public decimal MOrigin { get; set; }

        public decimal MScale { get; set; }

        public decimal XYTolerance { get; set; }

        public decimal ZTolerance { get; set; }

        public decimal MTolerance { get; set; }

        /// <summary>
        /// Stays false unless a HighPrecision element is present; its text is converted by ToBool
        /// with false passed in.
        /// </summary>
        public bool HighPrecision { get; set; }

        public decimal LeftLongitude { get; set; }
        /// <summary>
        /// Filled from the WKID element with ToInt32; stays 0 when the element is absent.
        /// </summary>
        public int WKID { get; set; }
    }

    /// <summary>
    /// 比例信息
    /// </summary>
    public class LODInfo
    {
        /// <summary>
        /// 级别ID
        /// </summary>
        public uint LevelID { get; set; }

        /// <summary>
        /// 级别的比例
        /// </summary>
        public double Scale { get; set; }

        /// <summary>
        /// 级别的分辨率
        /// </summary>
        public double Resolution { get; set; }
    }

    /// <summary>
    /// 缓存图片信息
    /// </summary>
    public class TileImageInfo
    {
        /// <summary>
        /// 缓存图块格式
        /// </summary>
        public ImageServiceImageFormat CacheTileFormat { get; set; }

        /// <summary>
        /// 图像的压缩质量
        /// </summary>
        public uint CompressionQuality { get; set; }

        /// <summary>
        /// 确定是否在导出图像时启用抗锯齿
        /// </summary>
        public bool Antialiasing { get; set; }

        /// <summary>
        /// 图片格式枚举
        /// </summary>
        public enum ImageServiceImageFormat
        {
            /// <summary>
            /// PNG24格式
            /// </summary>
            PNG24,
            /// <summary>
            /// JPG格式
            /// </summary>
            JPG,
            /// <summary>
            /// PNG8格式
            /// </summary>
            PNG8,
            /// <summary>
            /// JPGPNG格式
            /// </summary>
            JPGPNG,
            /// <summary>
            /// 默认格式
            /// </summary>
            Default
        }
    }

    /// <summary>
    /// 读取瓦片信息
    /// </summary>
    public class CacheStorageInfo
    {
        /// <summary>
        /// Compared verbatim by CacheHelper. esriMapCacheStorageModeCompact and
        /// esriMapCacheStorageModeCompactV2 pick the bundle readers; any other value, or null,
        /// falls to loose files.
        /// </summary>
        public string StorageFormat { get; set; }
        
        /// <summary>
        /// Bundle edge length in tiles. The compact readers divide by it, so 0 makes them throw
        /// DivideByZeroException. With 128, tile row 300 lies in the bundle starting at row 256.
        /// </summary>
        public int PacketSize { get; set; }
    }


   
}
