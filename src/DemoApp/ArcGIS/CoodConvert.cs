/*
 * Converts longitude and latitude between WGS84 and GCJ02 with the Krasovsky ellipsoid constants a
 * and ee. The forward direction evaluates two series of polynomial and sine terms on the point's
 * offset from (105, 35). It then scales the two results into degrees at the point's latitude and
 * adds them. The reverse direction applies the forward shift once and reflects the point across
 * it.
 */
using System;

namespace DemoApp.ArcGIS
{
    /// <summary>
    /// WGS84与GCJ02坐标转换（克拉索夫斯基椭球）
    /// </summary>
    public static class CoodConvert
    {
        const double a = 6378245.0;
        const double ee = 0.00669342162296594323;

        /// <summary>
        /// WGS84转GCJ02
        /// </summary>
        public static PointD GPS84ToGCJ02(PointD point)
        {
            double dLat = TransformLat(point.X - 105.0, point.Y - 35.0);
            double dLng = TransformLng(point.X - 105.0, point.Y - 35.0);
            double radLat = point.Y / 180.0 * Math.PI;
            double magic = 1 - ee * Math.Sin(radLat) * Math.Sin(radLat);
            double sqrtMagic = Math.Sqrt(magic);
            // a(1-ee)/magic^1.5 is the meridian radius of curvature at this latitude. Dividing by
            // it and multiplying by 180/π turns the series value into degrees of latitude.
            dLat = (dLat * 180.0) / ((a * (1 - ee)) / (magic * sqrtMagic) * Math.PI);
            // a/sqrt(magic)·cos(lat) is the radius of the parallel, so the shift in longitude
            // grows as latitude rises.
            dLng = (dLng * 180.0) / (a / sqrtMagic * Math.Cos(radLat) * Math.PI);
            return new PointD(point.X + dLng, point.Y + dLat);
        }

        /// <summary>
        /// GCJ02转WGS84
        /// </summary>
        public static PointD GCJ02ToGPS84(PointD point)
        {
            PointD offset = GPS84ToGCJ02(point);
            // If the forward shift moves (x, y) to (x+dx, y+dy), the result is (x-dx, y-dy). This
            // holds as long as the shift barely changes between the two points.
            return new PointD(point.X * 2 - offset.X, point.Y * 2 - offset.Y);
        }

        static double TransformLat(double x, double y)
        {
            double ret = -100.0 + 2.0 * x + 3.0 * y + 0.2 * y * y + 0.1 * x * y + 0.2 * Math.Sqrt(Math.Abs(x));
            ret += (20.0 * Math.Sin(6.0 * x * Math.PI) + 20.0 * Math.Sin(2.0 * x * Math.PI)) * 2.0 / 3.0;
            ret += (20.0 * Math.Sin(y * Math.PI) + 40.0 * Math.Sin(y / 3.0 * Math.PI)) * 2.0 / 3.0;
            ret += (160.0 * Math.Sin(y / 12.0 * Math.PI) + 320 * Math.Sin(y * Math.PI / 30.0)) * 2.0 / 3.0;
            return ret;
        }

        static double TransformLng(double x, double y)
        {
            double ret = 300.0 + x + 2.0 * y + 0.1 * x * x + 0.1 * x * y + 0.1 * Math.Sqrt(Math.Abs(x));
            ret += (20.0 * Math.Sin(6.0 * x * Math.PI) + 20.0 * Math.Sin(2.0 * x * Math.PI)) * 2.0 / 3.0;
            ret += (20.0 * Math.Sin(x * Math.PI) + 40.0 * Math.Sin(x / 3.0 * Math.PI)) * 2.0 / 3.0;
            ret += (150.0 * Math.Sin(x / 12.0 * Math.PI) + 300.0 * Math.Sin(x / 30.0 * Math.PI)) * 2.0 / 3.0;
            return ret;
        }
    }
}
