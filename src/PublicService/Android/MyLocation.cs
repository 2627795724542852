/*
 * Wraps the Baidu location SDK around one LocationClient held in a static field and shared by
 * every MyLocation instance. The first InitLocationOption call creates, configures and starts it,
 * and later calls either ask a running client for a new fix or restart a stopped one. Results
 * reach callers through the static Location class. MyLocationListener overwrites it on each
 * reported fix, so readers see the latest position.
 */
using Com.Baidu.Location;

namespace PublicService.Android
{
    /// <summary>
    /// 百度Location 处理类
    /// </summary>
    public class MyLocation
    {
        private global::Android.Content.Context _ApplicationContext;

        /// <summary>
        /// Static, so every MyLocation instance drives the same client, built with the context of
        /// the instance that first calls InitLocationOption.
        /// </summary>
        public static LocationClient _LocationClient;
        public MyLocation(global::Android.Content.Context applicationContext)
        {
            _ApplicationContext = applicationContext;
        }

        /// <summary>
        /// （测试代码）进行定位
        /// </summary>
        /// <returns></returns>
        public int RequestLocation()
        {
            // Returns 0 until InitLocationOption has created the client; after that it returns the
            // SDK's own result code.
            if (_LocationClient != null)
            {
                return _LocationClient.RequestLocation();
            }
            return 0;
        }
        /// <summary>
        /// （测试代码）配置定位成功后，SDK的返回值格式的初始化
        /// </summary>
        public void InitLocationOption()
        {
            // A running client keeps its options; only a new fix is requested.
            if (_LocationClient != null && _LocationClient.IsStarted)
            {
                _LocationClient.RequestLocation();
                return;
            }
            else if (_LocationClient != null && !_LocationClient.IsStarted)
            {
                // A stopped client is restarted with the options set on the first call.
                _LocationClient.Start();
                return;
            }

            _LocationClient = new Com.Baidu.Location.LocationClient(_ApplicationContext);
            //实例化BDLocationClientOption执行类
            var locationOption = new Com.Baidu.Location.LocationClientOption();
            // Built without an activity; it only writes into the static Location class.
            var myListener = new MyLocationListener();
            _LocationClient.RegisterLocationListener(myListener);

            //设置定位模式：高精度模式，低功耗模式，仅设备模式
            locationOption.SetLocationMode(Com.Baidu.Location.LocationClientOption.LocationMode.HightAccuracy);
            // Coordinates come back in the GCJ-02 system, so Location.Lat and Lng hold GCJ-02
            // values; with ScanSpan 5000, fixes are requested about every five seconds.
            locationOption.CoorType = "gcj02";
            //设置发起定位请求的间隔时需要大于等于1000ms才是有效的
            locationOption.ScanSpan = 5000;
            //设置定位
            locationOption.SetIsNeedAddress(true);
            //设置两种方式是否需要设备方向
            locationOption.SetNeedDeviceDirect(false);
            //应用被kill后是否终止定位进程kill进程时可以结束app进程同时定位进程
            locationOption.SetIgnoreKillProcess(false);
            //设置定位成功后返回地址位置信息
            locationOption.SetIsNeedLocationDescribe(true);
            //设置定位成功后返回周围POI信息
            locationOption.SetIsNeedLocationPoiList(true);
            //设置定位发生错误通过日志文件发送
            locationOption.SetIgnoreCacheException(false);
            locationOption.SetOpenAutoNotifyMode();
            // The options are assigned before Start, so the first fix already uses them.
            _LocationClient.LocOption = locationOption;
            _LocationClient.Start();

        }
    }
    /// <summary>
    /// 定位数据
    /// </summary>
    public static class Location
    {
        /// <summary>
        /// 经度
        /// </summary>
        public static double Lng { get; set; }
        /// <summary>
        /// 纬度
        /// </summary>
        public static double Lat { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        public static string Describe { get; set; }
    }

    public class MyLocationListener : Com.Baidu.Location.BDAbstractLocationListener
    {
        private global::Android.App.Activity _activity;
        public MyLocationListener()
        {
        }
        public MyLocationListener(global::Android.App.Activity activity)
        {
            _activity = activity;
        }

        /// <summary>
        /// Runs for each fix the SDK reports and overwrites all three static values; location must
        /// not be null.
        /// </summary>
        public override void OnReceiveLocation(BDLocation location)
        {
            Location.Lat = location.Latitude;
            Location.Lng = location.Longitude;
            Location.Describe = location.LocationDescribe;
        }
    }
}
