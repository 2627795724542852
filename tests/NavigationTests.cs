/*
 * Checks the page's coordinate and navigation calls through the shared Phone fixture. These are
 * the WGS-84 to GCJ-02 conversion of point lists and back, the location the page receives, and the
 * route intents sent to the Gaode and Baidu map apps. Route is one trip given as strings: the
 * start is flng/flat and the end is tlng/tlat. ANDROID_APPS names the packages the map-app checks
 * take as installed.
 */
using System;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    [Collection("phone")]
    public class NavigationTests
    {
        const string Route = "{\"flng\":\"117.6472\",\"flat\":\"24.5130\",\"tlng\":\"118.0894\",\"tlat\":\"24.4798\",\"navtype\":\"2\"}";
        readonly Phone phone;

        public NavigationTests(Phone phone)
        {
            this.phone = phone;
            phone.Reset();
        }

        /// <summary>
        /// Casts the JSON token to double and requires it to lie within ±tolerance of expected.
        /// </summary>
        static void Near(double expected, JToken actual, double tolerance) => Assert.InRange((double)actual, expected - tolerance, expected + tolerance);

        [Fact]
        public void Cood2GCJ02ConvertsEachPointAndKeepsTheKey()
        {
            var result = JObject.Parse(phone.Call("AndroidMethod.Cood2GCJ02 {\"key\":\"k\",\"coods\":[[117.6472,24.5130],[118.0894,24.4798]]}"));
            Assert.Equal("k", (string)result["key"]);
            // The first point moves by about +0.004786 in longitude and -0.002978 in latitude, and
            // the second by a similar amount.
            Near(117.651986, result["coods"][0][0], 1e-5);
            Near(24.510022, result["coods"][0][1], 1e-5);
            Near(118.094377, result["coods"][1][0], 1e-5);
            Near(24.477153, result["coods"][1][1], 1e-5);
            // Text that is not JSON comes back unchanged instead of as an error.
            Assert.Equal("not json", phone.Call("AndroidMethod.Cood2GCJ02 not json"));
        }

        [Fact]
        public void Cood2GPSConvertsBack()
        {
            var result = JArray.Parse(phone.Call("AndroidMethod.Cood2GPS [[117.651986,24.510022]]"));
            // The reverse conversion only comes back to about 2e-5 of the original point.
            Near(117.6472, result[0][0], 2e-5);
            Near(24.5130, result[0][1], 2e-5);
            // Malformed JSON likewise comes back unchanged.
            Assert.Equal("[1,", phone.Call("AndroidMethod.Cood2GPS [1,"));
        }

        [Fact]
        public void LocationCallsGiveTheFixInWgs84()
        {
            // The page's fix is expected in WGS-84, within 2e-5 of 117.6472, 24.5130.
            var location = JObject.Parse(phone.Call("AndroidMethod.GetLocation"));
            Near(117.6472, location["Lng"], 2e-5);
            Near(24.5130, location["Lat"], 2e-5);
            Assert.Equal("漳州市芗城区", (string)location["State"]);
            var downMapLocation = JObject.Parse(phone.Call("AndroidMethod.GetDownMapLocation"));
            // GetDownMapLocation must give exactly the same numbers, under lower-case keys.
            Assert.Equal((double)location["Lng"], (double)downMapLocation["lng"]);
            Assert.Equal((double)location["Lat"], (double)downMapLocation["lat"]);
        }

        [Fact]
        public void GaodeRoutesInGcj02WhereItIsInstalled()
        {
            // With the package not installed, the page gets the install prompt as its return
            // value.
            Assert.Equal("请先安装高德地图客户端", phone.Call("AndroidMethod.Gaode " + Route));
            Environment.SetEnvironmentVariable("ANDROID_APPS", "com.autonavi.minimap");
            string shown = phone.Run("AndroidMethod.Gaode " + Route);
            // The start point sent to Gaode is the GCJ-02 form of the route's start, the same
            // numbers Cood2GCJ02 gives above. The t=2 comes with Route's navtype 2.
            Assert.Contains("act=android.intent.action.VIEW dat=amapuri://route/plan/?sid=BGVIS1&slat=24.51002", shown);
            Assert.Contains("&slon=117.65198", shown);
            Assert.Contains("&dlat=24.47715", shown);
            Assert.Contains("&dlon=118.09437", shown);
            Assert.Contains("&dev=0&t=2 pkg=com.autonavi.minimap", shown);
        }

        [Fact]
        public void BaiduRoutesWhereItIsInstalled()
        {
            Assert.Equal("请先安装百度地图客户端", phone.Call("AndroidMethod.Baidu " + Route));
            Environment.SetEnvironmentVariable("ANDROID_APPS", "com.baidu.BaiduMap");
            // Baidu gets the route's raw coordinates, latitude first and unconverted, and walking
            // mode for navtype 2.
            Assert.Contains("dat=baidumap://map/direction?origin=24.5130,117.6472&destination=24.4798,118.0894&mode=walking", phone.Run("AndroidMethod.Baidu " + Route));
        }
    }
}
