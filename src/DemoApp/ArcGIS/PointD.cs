/*
 * A settable pair of doubles for one point, with longitude in X and latitude in Y.
 */
namespace DemoApp.ArcGIS
{
    /// <summary>
    /// 坐标点，X为经度，Y为纬度
    /// </summary>
    public class PointD
    {
        public PointD(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }
}
