// Stand-in for the Baidu location SDK binding (Com.Baidu.Location): the client reports the fix that
// ANDROID_LOCATION gives ("lat,lng,description", taken as being in the coordinate type asked for),
// to its listeners, when it starts and on each request; where that is unset there is no fix.
using System.Collections.Generic;
using System.Globalization;
using Android;

namespace Com.Baidu.Location
{
    public class BDLocation : Java.Lang.Object
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string LocationDescribe { get; set; }
    }

    public abstract class BDAbstractLocationListener : Java.Lang.Object
    {
        public abstract void OnReceiveLocation(BDLocation location);
    }

    public class LocationClientOption : Java.Lang.Object
    {
        public enum LocationMode
        {
            HightAccuracy,
            BatterySaving,
            DeviceSensors
        }

        public string CoorType { get; set; }
        public int ScanSpan { get; set; }

        public void SetLocationMode(LocationMode mode)
        {
        }

        public void SetIsNeedAddress(bool isNeed)
        {
        }

        public void SetNeedDeviceDirect(bool isNeed)
        {
        }

        public void SetIgnoreKillProcess(bool ignore)
        {
        }

        public void SetIsNeedLocationDescribe(bool isNeed)
        {
        }

        public void SetIsNeedLocationPoiList(bool isNeed)
        {
        }

        public void SetIgnoreCacheException(bool ignore)
        {
        }

        public void SetOpenAutoNotifyMode()
        {
        }
    }

    public class LocationClient : Java.Lang.Object
    {
        readonly List<BDAbstractLocationListener> listeners = new List<BDAbstractLocationListener>();

        public LocationClient(Android.Content.Context context)
        {
        }

        public LocationClientOption LocOption { get; set; }
        public bool IsStarted { get; private set; }

        public void RegisterLocationListener(BDAbstractLocationListener listener) => listeners.Add(listener);

        public void Start()
        {
            IsStarted = true;
            RequestLocation();
        }

        /// <summary>0 where the request is made, 1 where the client is not started.</summary>
        public int RequestLocation()
        {
            if (!IsStarted)
            {
                return 1;
            }
            string[] fix = Device.Location;
            if (fix != null)
            {
                var location = new BDLocation { Latitude = double.Parse(fix[0], CultureInfo.InvariantCulture), Longitude = double.Parse(fix[1], CultureInfo.InvariantCulture), LocationDescribe = fix.Length > 2 ? fix[2] : null };
                listeners.ForEach(l => l.OnReceiveLocation(location));
            }
            return 0;
        }
    }
}
