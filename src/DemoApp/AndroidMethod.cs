/*
 * Exposes native Android features to JavaScript running in a WebView, through exported methods
 * covering sharing, coordinate conversion, photos, navigation, dialing, location, offline map
 * tiles and downloads, version and exit. Results go back to the page in two ways: quick calls
 * return a string, while long work runs on the thread pool and reports progress by evaluating
 * window functions in AppContext.MainWebView inside RunOnUiThread. DownMap and DelMap create and
 * delete area folders under the MapData directory, and Offline and GetDownMapLocation read those
 * same folders. Coordinates handed to the page are WGS84; the stored location is converted from
 * GCJ02 before it is returned.
 */
using Android.App;
using Android.Content;
using Android.Net;
using System.Threading;
using Android.Webkit;
using System.IO;
using Java.Interop;
using Newtonsoft.Json;
using PublicService.Android;
using Android.OS;
using System.Text;
using System.Net;
using System;
using System.Collections.Generic;
using DemoApp.ArcGIS;
using Android.Support.V4.Content;
using Android.Support.V4.App;
using Android.Provider;
using Plugin.Media;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System.Threading.Tasks;

namespace DemoApp
{
    public partial class AndroidMethod : Java.Lang.Object
    {
        /// <summary>
        /// Activity used to start intents, request permissions and marshal callbacks onto the UI
        /// thread.
        /// </summary>
        Activity _activity;
        /// <summary>
        /// The three static fields are overwritten by every constructor call, so they hold the
        /// values from the most recently built instance.
        /// </summary>
        static Android.Content.Res.Resources _res;
        static Context _ApplicationContext;
        static int _Version;
        string mSavePath;
        int progress;
        bool cancelUpdate;
        Android.Widget.ProgressBar mProgress;
        AlertDialog alertDialog;

        /// <summary>
        /// Root folder for offline map packages: each direct subfolder is one downloaded area,
        /// named by the area code it was saved under.
        /// </summary>
        string _BasePath = System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.Path, "MapData");
        /// <summary>
        /// Folder named qhfd under the external storage root, computed once per instance.
        /// </summary>
        string _AppPath = System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.Path, "qhfd");

        /// <summary>
        /// Stores the host activity and context. _Version becomes what GetVersion reports, and
        /// _ApplicationContext is what installApk starts its intent from.
        /// </summary>
        public AndroidMethod(Activity activity, Android.Content.Res.Resources res, int version, Context applicationContext)
        {
            _activity = activity;
            _res = res;
            _Version = version;
            _ApplicationContext = applicationContext;
        }

        /// <summary>
        /// 分享
        /// </summary>
        /// <returns>The share.</returns>
        [JavascriptInterface]
        [Export("Share")]
        public bool Share()
        {
            // Returns true as soon as the chooser is started. Any exception from building or
            // starting the intent shows a short toast and returns false.
            try
            {
                Intent share = new Intent();
                share.SetAction(Intent.ActionSend);
                share.PutExtra(Intent.ExtraText, "点击查看漳州气候福地App\n http://download.example:8050/zzqhfd/app/appDownload.html");
                share.SetType("text/plain");
                _activity.StartActivity(Intent.CreateChooser(share, "分享到"));
                return true;
            }
            catch (System.Exception)
            {
                Android.Widget.Toast.MakeText(_activity.ApplicationContext, "分享出现异常！", Android.Widget.ToastLength.Short).Show();
                return false;
            }
        }
        /// <summary>
        /// 显示Toast
        /// </summary> 
        [Android.Webkit.JavascriptInterface]
        [Export("ShowToast")]
        public void ShowToast(string Message)
        {
            // Despite the name, no Android toast is shown; the message is inserted between single
            // quotes into a call to window.test, which runs on the UI thread.
            _activity.RunOnUiThread(() =>
            {
                AppContext.MainWebView.EvaluateJavascript("window.test('" + Message + "')", null);
            });
            // Blocks the calling bridge thread for two seconds after queuing the script.
            Thread.Sleep(2000);
        }
        /// <summary>
        /// 获取最新的推送消息的标题
        /// </summary>
        [Android.Webkit.JavascriptInterface]
        [Export("GetJpushTitle")]
        public string GetJpushTitle()
        {
            // Returns whatever AppContext last stored, which can be null if nothing has been
            // stored.
            return AppContext.LatestPushNotificationTitle;
        }
        /// <summary>
        /// 获取最新的推送消息内容
        /// </summary>
        [Android.Webkit.JavascriptInterface]
        [Export("GetJpushContent")]
        public string GetJpushContent()
        {
            return AppContext.LatestPushAlert;
        }
        /// <summary>
        /// 经纬度转换WGS84转GCJ02
        /// </summary>
        [Android.Webkit.JavascriptInterface]
        [Export("Cood2GCJ02")]
        public string Cood2GCJ02(string json)
        {
            // Expects an object with a key and a coods list of [lng, lat] pairs. The key is copied
            // through and each pair is converted, with index 0 used as X and index 1 as Y.
            try
            {
                CoodModel resultmodel = new CoodModel();
                CoodModel arg = JsonConvert.DeserializeObject<CoodModel>(json);
                resultmodel.coods = new System.Collections.Generic.List<double[]>();
                resultmodel.key = arg.key;
                foreach (double[] linetemp in arg.coods)
                {
                    PointD GCJPoint = CoodConvert.GPS84ToGCJ02(new PointD(linetemp[0], linetemp[1]));
                    resultmodel.coods.Add(new double[] { GCJPoint.X, GCJPoint.Y });
                }
                return JsonConvert.SerializeObject(resultmodel);
            }
            catch (System.Exception)
            { }
            // Any failure, such as bad JSON, a null coods list or a pair shorter than two items,
            // returns the input string unchanged, so the caller cannot tell a failed conversion
            // from a successful one by the type of the result.
            return json;
        }

        /// <summary>
        /// 经纬度转换GCJ02转WGS84
        /// </summary>
        [Android.Webkit.JavascriptInterface]
        [Export("Cood2GPS")]
        public string Cood2GPS(string json)
        {
            // Unlike Cood2GCJ02, the input here is a bare JSON array of [lng, lat] pairs with no
            // key wrapper, and the output has the same shape.
            try
            {
                System.Collections.Generic.List<double[]> list = JsonConvert.DeserializeObject<System.Collections.Generic.List<double[]>>(json);
                System.Collections.Generic.List<double[]> resultlist = new System.Collections.Generic.List<double[]>();
                foreach (double[] linetemp in list)
                {
                    PointD GPSPoint = CoodConvert.GCJ02ToGPS84(new PointD(linetemp[0], linetemp[1]));
                    resultlist.Add(new double[] { GPSPoint.X, GPSPoint.Y });
                }
                return JsonConvert.SerializeObject(resultlist);
            }
            catch (System.Exception)
            { }
            return json;
        }

        /// <summary>
        /// Shifts the point to GCJ02 first, then applies a polar adjustment. For example, a GCJ02
        /// point at (0, 0) gives z = 0 and theta = 0.000003, so the result is (0.0065, 0.006). This
        /// method is not exported to JavaScript.
        /// </summary>
        public PointD GPS2BD(double lng, double lat)
        {
            PointD GCJPoint = CoodConvert.GPS84ToGCJ02(new PointD(lng, lat));
            double x = GCJPoint.X, y = GCJPoint.Y;
            double z = System.Math.Sqrt(x * x + y * y) + 0.00002 * System.Math.Sin(y * System.Math.PI);
            double theta = System.Math.Atan2(y, x) + 0.000003 * System.Math.Cos(x * System.Math.PI);
            double lng_bd = z * System.Math.Cos(theta) + 0.0065;
            double lat_bd = z * System.Math.Sin(theta) + 0.006;
            return new PointD(lng_bd, lat_bd);
        }

        /// <summary>
        /// 拍照返回json字符串
        /// </summary>
        [Android.Webkit.JavascriptInterface]
        [Export("TakeAPicture")]
        public string TakeAPicture(string action)
        {
            // Blocks the bridge thread on .Result until the async picker or camera flow finishes.
            // Any action other than "library" goes to the camera.
            if (action == "library")
                return JsonConvert.SerializeObject(this.SelectImageFromLibrary().Result);
            else
                return JsonConvert.SerializeObject(this.TakePhotoFromCamera().Result);
        }

        /// <summary>
        /// Gathers a picked photo as base64 plus its path and extension. isok starts true and is
        /// cleared on each early exit, with msg saying why.
        /// </summary>
        async Task<PhotoModel> SelectImageFromLibrary()
        {
            PhotoModel pm = new PhotoModel();
            pm.isok = true;
            await CrossMedia.Current.Initialize();
            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                pm.isok = false;
                pm.msg = "无法打开照片库,设备不支持";
                return pm;
            }
            // Photos permission is requested only when not already granted; the status from that
            // request then decides between the two branches below.
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Photos);
            if (status != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Photos);
                status = results[Permission.Photos];
            }
            if (status == PermissionStatus.Granted)
            {
                // Asks the picker for a small, 92-quality image. A null result means the user
                // picked nothing.
                var file = await CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions() { PhotoSize = Plugin.Media.Abstractions.PhotoSize.Small, CompressionQuality = 92 });
                if (file == null)
                {
                    pm.isok = false;
                    pm.msg = "未选择图片";
                    return pm;
                }
                byte[] bytes;
                // StreamToBytes needs a stream that supports Length and Seek.
                using (Stream stream = file.GetStream())
                {
                    bytes = StreamToBytes(stream);
                }
                pm.base64 = System.Convert.ToBase64String(bytes);
                pm.path = file.Path;
                // fileName holds the text after the last dot in the whole path. "/a/b.jpg" gives
                // "jpg", and "/a/b" gives "". A path with a dot only in a folder name, such as
                // "/x.y/z", gives "y/z".
                string[] pmname = file.Path.Split('.');
                pm.fileName = pmname.Length > 1 ? pmname[pmname.Length - 1] : "";
                file.Dispose();

            }
            else
            {
                pm.isok = false;
                pm.msg = "没有权限访问照片库";
                return pm;
            }
            return pm;
        }
        /// <summary>
        /// Launches the system camera and waits synchronously for the result signalled through
        /// AppContext.PhotographEnd.
        /// </summary>
        async Task<PhotoModel> TakePhotoFromCamera()
        {
            PhotoModel pm = new PhotoModel();
            pm.isok = true;
            // Resets the shared flag before the camera starts, so the wait loop below cannot see a
            // value left over from an earlier capture.
            AppContext.PhotographEnd = 0;
            await CrossMedia.Current.Initialize();
            //相机是不可用或者因为其他原因不支持拍摄照片
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                pm.msg = "无法访问摄像头,设备不支持";
                pm.isok = false;
                return pm;
            }
            //判断是否有权限访问相机或者存储卡
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
            // Camera and storage must both be granted. If either is missing, both are requested
            // together and the fresh results replace the old ones.
            var status2 = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
            if (status != PermissionStatus.Granted || status2 != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Camera, Permission.Storage });//请求权限
                status = results[Permission.Camera];
                status2 = results[Permission.Storage];
            }
            if (status == PermissionStatus.Granted && status2 == PermissionStatus.Granted)
            {
                //拼装一个调用相机的Intent对象,打开系统相机
                Java.IO.File photoDir = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures);
                // A GUID in the name gives every capture its own file in the public Pictures
                // folder.
                Java.IO.File mediaFile = new Java.IO.File(photoDir, "NDRF" + Guid.NewGuid().ToString() + ".jpg");
                Intent intent = new Intent(MediaStore.ActionImageCapture);
                intent.PutExtra(MediaStore.ExtraOutput, Android.Net.Uri.FromFile(mediaFile));//路径
                intent.PutExtra(MediaStore.ExtraVideoQuality, 1);//质量

                // Request code 9 identifies this capture when the activity receives the result.
                _activity.StartActivityForResult(intent, 9);
                // Polls every 50 ms until PhotographEnd leaves 0. Value 1 is read as a saved
                // photo; any other nonzero value marks failure, with msg left unset.
                while (AppContext.PhotographEnd == 0)
                {
                    Thread.Sleep(50);
                }
                if (AppContext.PhotographEnd == 1)
                {
                    // Reads back the file the camera was told to write through ExtraOutput.
                    // fileName is always "jpg" on this path.
                    byte[] bytes = File.ReadAllBytes(mediaFile.Path);
                    pm.base64 = System.Convert.ToBase64String(bytes);
                    pm.path = mediaFile.Path;
                    pm.fileName = "jpg";
                }
                else
                {
                    pm.isok = false;
                }

            }
            else
            {
                pm.isok = false;
                pm.msg = "没有权限访问照片库";
            }
            return pm;
        }
        /// <summary>
        /// Sizes the buffer from stream.Length, fills it with a single Read call, then rewinds the
        /// stream to the start.
        /// </summary>
        byte[] StreamToBytes(Stream stream)
        {
            byte[] bytes = new byte[stream.Length];
            stream.Read(bytes, 0, bytes.Length);
            stream.Seek(0, SeekOrigin.Begin);
            return bytes;
        }
        /// <summary>
        /// 选择图片
        /// </summary>
        [Android.Webkit.JavascriptInterface]
        [Export("TakeAPicture2")]
        public void TakeAPicture2()
        {
            // The permission request does not wait for the user's answer; the picker intent below
            // is started either way.
            if (ContextCompat.CheckSelfPermission(_activity, Android.Manifest.Permission.Camera) != (int)Android.Content.PM.Permission.Granted)
            {
                ActivityCompat.RequestPermissions(_activity, new string[] { Android.Manifest.Permission.Camera }, 0);
            }
            // IsThereAnAppToTakePictures always returns true, so the folder is always prepared.
            if (IsThereAnAppToTakePictures())
            {
                CreateDirectoryForPictures();
            }
            // The name uses the current thread's CPU time in milliseconds, not wall-clock time.
            Java.IO.File file = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures), "rfkx_" + Android.OS.SystemClock.CurrentThreadTimeMillis() + ".png");
            Intent intent = new Intent(Intent.ActionGetContent, null);
            intent.SetType("image/*");
            Android.Net.Uri photoUri = Android.Net.Uri.FromFile(file); //传递路径
            intent.PutExtra(MediaStore.ExtraOutput, photoUri);//更改系统默认存储路径
            intent.PutExtra(MediaStore.ExtraVideoQuality, 1);//控制摄像机视频录制的视频质量（相机配置最高视频质量
            _activity.StartActivityForResult(intent, 0);
        }
        /// <summary>
        /// 获取气象信息
        /// </summary>
        [Android.Webkit.JavascriptInterface]
        [Export("GetMeteo")]
        public string GetMeteo()
        {
            // Runs the HTTP GET synchronously on the calling thread and returns the raw JSON body
            // with every degree-Celsius sign removed.
            try
            {
                //第三方接口：http://www.weather.com.cn/data/cityinfo/101230301.html json返回的
                HttpWebRequest request;
                request = (HttpWebRequest)HttpWebRequest.Create("http://www.weather.com.cn/data/cityinfo/101230301.html");
                request.Accept = "application/json";
                request.Method = "GET";
                request.ContentType = "multipart/form-data;";
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                {
                    return sr.ReadToEnd().Replace("℃", "");
                }
            }
            catch (System.Exception)
            {
                // Any network or read failure yields an empty string, which the page has to treat
                // as no data.
                return "";
            }
        }
        private bool IsThereAnAppToTakePictures()
        {
            return true;
        }

        /// <summary>
        /// Stores the folder in the shared App._dir. Mkdirs also creates any missing parent
        /// folders.
        /// </summary>
        private void CreateDirectoryForPictures()
        {
            App._dir = new Java.IO.File(
            Android.OS.Environment.GetExternalStoragePublicDirectory(
            Android.OS.Environment.DirectoryPictures), "CameraAppDemo");
            if (!App._dir.Exists())
            {
                App._dir.Mkdirs();
            }
        }

        /// <summary>
        /// 退出
        /// </summary>
        [Android.Webkit.JavascriptInterface]
        [Export("Exit")]
        public void Exit()
        {
            // NextToExit stays true for about one second and is then cleared on a pool thread. A
            // second call within that window sees it still set.
            AppContext.NextToExit = true;
            ThreadPool.QueueUserWorkItem(o =>
            {
                System.Threading.Thread.Sleep(1000);
                AppContext.NextToExit = false;
            });
        }
        /// <summary>
        /// 杀死进程退出
        /// </summary>
        [Android.Webkit.JavascriptInterface]
        [Export("KillProcess")]
        public void KillProcess()
        {
            // Ends the process at once, with no activity lifecycle callbacks and no cleanup.
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }
        /// <summary>
        /// 高德导航
        /// </summary>
        [Android.Webkit.JavascriptInterface]
        [Export("Gaode")]
        public string Gaode(string json)
        {
            try
            {
                // The installed check comes first, so a missing app is reported even when json is
                // empty.
                if (!IsInstalled("com.autonavi.minimap"))
                {
                    return "请先安装高德地图客户端";
                }
                if (string.IsNullOrEmpty(json))
                {
                    return "";
                }
                NavModel model = JsonConvert.DeserializeObject<NavModel>(json);
                // Both points are parsed from strings with double.Parse and moved from WGS84 to
                // GCJ02 before being put into the URI. A malformed number lands in the catch block
                // and returns "导航异常".
                PointD toPoint = CoodConvert.GPS84ToGCJ02(new PointD(double.Parse(model.tlng), double.Parse(model.tlat)));
                PointD fromPoint = CoodConvert.GPS84ToGCJ02(new PointD(double.Parse(model.flng), double.Parse(model.flat)));
                StringBuilder stringBuilder = new StringBuilder("amapuri://route/plan/?sid=BGVIS1");
                // Builds an amapuri route-plan URI with start and end as lat/lon pairs. navtype
                // "2" yields t=2; every other value yields t=0.
                stringBuilder.Append("&slat=").Append(fromPoint.Y).Append("&slon=").Append(fromPoint.X).Append("&did=BGVIS2")
                                .Append("&dlat=").Append(toPoint.Y).Append("&dlon=").Append(toPoint.X).Append("&dev=").Append(0)
                                .Append("&t=").Append(model.navtype == "2" ? "2" : "0");
                //创建一个广播意图 和广播意图关联的URI 和路线规划的方式
                Android.Content.Intent intent = new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(stringBuilder.ToString()));
                // Restricting the intent to that package keeps the URI from being handled by any
                // other app.
                intent.SetPackage("com.autonavi.minimap");
                _activity.StartActivity(intent);
                return "";
            }
            catch (Exception)
            {
                // The empty string returned above means navigation was launched; any non-empty
                // result is a message for the page to show.
                return "导航异常";
            }
        }

        /// <summary>
        /// 百度导航
        /// </summary>
        [Android.Webkit.JavascriptInterface]
        [Export("Baidu")]
        public string Baidu(string json)
        {
            // This method has no try/catch, so bad JSON or a failed StartActivity is thrown back
            // to the bridge instead of being turned into a message.
            if (!IsInstalled("com.baidu.BaiduMap"))
            {
                return "请先安装百度地图客户端";
            }
            if (string.IsNullOrEmpty(json))
            {
                return "";
            }
            NavModel model = JsonConvert.DeserializeObject<NavModel>(json);
            // navtype "2" selects walking; anything else, including null, selects driving.
            string navType = (model.navtype == "2") ? "walking" : "driving";
            Android.Content.Intent intent = new Android.Content.Intent();
            //创建一个广播意图 和广播意图关联的URI 和路线规划的方式
            intent.SetData(Android.Net.Uri.Parse("baidumap://map/direction?origin=" + model.flat + "," + model.flng + "&destination=" + model.tlat + "," + model.tlng + "&mode=" + navType + "&src=andr.baidu.openAPIdemo&coord_type=wgs84"));
            // 设置intent
            _activity.StartActivity(intent);
            return "";
        }
        /// <summary>
        /// Scans every installed package for an exact, case-sensitive name match and returns false
        /// when the list is null.
        /// </summary>
        private bool IsInstalled(string packageName)
        {
            IList<Android.Content.PM.PackageInfo> pinfo = _activity.ApplicationContext.PackageManager.GetInstalledPackages(Android.Content.PM.PackageInfoFlags.Activities);
            if (pinfo != null)
            {
                foreach (Android.Content.PM.PackageInfo info in pinfo)
                {
                    if (info.PackageName.Equals(packageName))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 拨打电话
        /// </summary>
        [Android.Webkit.JavascriptInterface]
        [Export("CallPhone")]
        public void CallPhone(string phone)
        {
            // ActionDial opens the dialer with the number filled in but does not place the call.
            Intent intent = new Intent(Intent.ActionDial, Android.Net.Uri.Parse("tel:" + phone));
            _activity.StartActivity(intent);
        }

        /// <summary>
        /// 离线地图瓦片
        /// </summary>
        [Android.Webkit.JavascriptInterface]
        [Export("Offline")]
        public string Offline(string json)
        {
            // Takes tile coordinates from the JSON and echoes the whole model back, with base64
            // filled in when a tile is found.
            try
            {
                OfflineModel md = JsonConvert.DeserializeObject<OfflineModel>(json);
                string layer = md.layer;
                string serviceName = md.serviceName;
                int level = md.tilematrix;
                int col = md.tilecol;
                int row = md.tilerow;
                string format = md.format;
                string request = md.request;
                int offsetSize = md.offset;
                System.IO.DirectoryInfo folder = new System.IO.DirectoryInfo(_BasePath);
                // Area folders are tried in the order GetDirectories returns them. A folder that
                // throws is skipped, and the first tile over 200 bytes wins. When nothing
                // qualifies, the model comes back with base64 unset.
                foreach (var item in folder.GetDirectories())
                {
                    byte[] bytes;
                    try
                    {
                        bytes = BELMEZA.MapService.ArcGIS.CacheHelper.GetTiled(item.FullName, level, row, col, offsetSize);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    // Tiles of 200 bytes or less are treated as absent, and the search moves on to
                    // the next area folder.
                    if (bytes.Length > 200)
                    {
                        md.base64 = System.Convert.ToBase64String(bytes);
                        break;
                    }
                }
                return JsonConvert.SerializeObject(md);
            }
            catch (Exception)
            {
                // Failures outside the per-folder loop, such as bad JSON or a missing MapData
                // folder, return an empty model instead of the echoed request.
                return JsonConvert.SerializeObject(new OfflineModel());
            }
        }
        /// <summary>
        /// 下载区域
        /// </summary>
        [Android.Webkit.JavascriptInterface]
        [Export("DownMap")]
        public void DownMap(string areaCode)
        {
            // The permission request does not wait for the user's answer; MapData is created only
            // when permission is already granted, but the download below starts either way.
            if (ContextCompat.CheckSelfPermission(_activity, Android.Manifest.Permission.WriteExternalStorage) != (int)Android.Content.PM.Permission.Granted)
            {
                //如果没有权限，那么请求权限 申请权限
                ActivityCompat.RequestPermissions(_activity, new string[] { Android.Manifest.Permission.WriteExternalStorage }, 0);
            }
            else
            {
                if (!Directory.Exists(_BasePath))
                {
                    Directory.CreateDirectory(_BasePath);
                }
            }
            // Sends the "connecting" state to the page before any network work begins. The JSON is
            // placed inside single quotes in the script call.
            _activity.RunOnUiThread(() =>
            {
                string json = JsonConvert.SerializeObject(new { areaCode, state = "正在建立连接", downEnd = false });
                AppContext.MainWebView.EvaluateJavascript("window.downDes('" + json + "')", null);
            });
            ThreadPool.QueueUserWorkItem(o =>
            {
                try
                {
                    // GetAreaPath runs inside the try block, so an area code that resolves outside
                    // MapData ends in the "下载失败" callback.
                    string downPath = GetAreaPath(areaCode);
                    HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create("http://mapdata.example:8050/ndrf/api/svc/com/getfile?areaCode=" + areaCode);
                    request.Accept = "*/*";
                    request.Method = "GET";
                    request.ContentType = "application/octet-stream";
                    using (HttpWebResponse webResponse = (HttpWebResponse)request.GetResponse())
                    {
                        // ContentLength is -1 when the server sends no length. Any negative value
                        // is reported as a missing package, with downEnd true so the page can stop
                        // waiting.
                        int downcount = (int)webResponse.ContentLength;
                        if (downcount < 0)
                        {
                            _activity.RunOnUiThread(() =>
                            {
                                string json = JsonConvert.SerializeObject(new { areaCode, state = "", downEnd = true });
                                AppContext.MainWebView.EvaluateJavascript("window.downDes('" + json + "')", null);
                                AppContext.MainWebView.EvaluateJavascript("window.downToast('服务器未找到对应的地图包')", null);
                            });
                            return;
                        }
                        Stream inputStream = webResponse.GetResponseStream();
                        MemoryStream memoryStream = new MemoryStream();
                        // The read buffer is as large as the whole download, so one Read may
                        // deliver everything or only part of it.
                        byte[] bytes = new byte[downcount];
                        long totalnow = 0;
                        int count;
                        while ((count = inputStream.Read(bytes, 0, bytes.Length)) > 0)
                        {
                            totalnow += count;
                            // Running fraction of bytes received. With downcount 1000 and 400
                            // bytes read so far, the page receives percent 0.4.
                            float percent = (float)(totalnow) / downcount;
                            // percent is declared inside the loop, so each queued UI callback
                            // captures its own value rather than the last one.
                            _activity.RunOnUiThread(() =>
                            {
                                string json = JsonConvert.SerializeObject(new { areaCode, percent });
                                AppContext.MainWebView.EvaluateJavascript("window.percent('" + json + "')", null);
                            });
                            memoryStream.Write(bytes, 0, count);
                        }
                        byte[] downbytes = memoryStream.ToArray();
                        if (!Directory.Exists(downPath))
                        {
                            Directory.CreateDirectory(downPath);
                        }
                        string downfilePath = System.IO.Path.Combine(downPath, areaCode + ".zip");
                        // The zip is written next to its extraction target, named after the area
                        // code. Unzipping, closing the memory stream and deleting the zip happen
                        // on another pool work item, and only then is "下载完成" reported.
                        File.WriteAllBytes(downfilePath, downbytes);
                        ThreadPool.QueueUserWorkItem(o2 =>
                        {
                            ZipHelper.UnZipFile(downfilePath, downPath);
                            memoryStream.Close();
                            File.Delete(downfilePath);
                            _activity.RunOnUiThread(() =>
                            {
                                string json = JsonConvert.SerializeObject(new { areaCode, state = "下载完成", downEnd = true });
                                AppContext.MainWebView.EvaluateJavascript("window.downDes('" + json + "')", null);
                            });
                        });
                    }
                }
                catch (Exception)
                {
                    // Any failure from path checking through saving the zip reports downEnd true
                    // plus a retry toast, so the page leaves the downloading state.
                    _activity.RunOnUiThread(() =>
                    {
                        string json = JsonConvert.SerializeObject(new { areaCode, state = "", downEnd = true });
                        AppContext.MainWebView.EvaluateJavascript("window.downDes('" + json + "')", null);
                        AppContext.MainWebView.EvaluateJavascript("window.downToast('下载失败,请重试')", null);
                    });
                }
            });
        }
        /// <summary>
        /// 删除地图包
        /// </summary>
        [Android.Webkit.JavascriptInterface]
        [Export("DelMap")]
        public void DelMap(string areaCode)
        {
            // As in DownMap, the deletion below runs without waiting for the permission answer.
            if (ContextCompat.CheckSelfPermission(_activity, Android.Manifest.Permission.WriteExternalStorage) != (int)Android.Content.PM.Permission.Granted)
            {
                //如果没有权限，那么请求权限 申请权限
                ActivityCompat.RequestPermissions(_activity, new string[] { Android.Manifest.Permission.WriteExternalStorage }, 0);
            }
            ThreadPool.QueueUserWorkItem(o =>
            {
                try
                {
                    string areaPath = GetAreaPath(areaCode);
                    if (Directory.Exists(areaPath))
                    {
                        // Deletes the area folder recursively. A folder that is already missing is
                        // not an error.
                        Directory.Delete(areaPath, true);
                    }
                    _activity.RunOnUiThread(() =>
                    {
                        string json = Newtonsoft.Json.JsonConvert.SerializeObject(new { state = "", areaCode, downEnd = true });
                        // Both outcomes call the same DelMapCallBack; failure is signalled only by
                        // an empty areaCode.
                        AppContext.MainWebView.EvaluateJavascript("window.AndroidMethod.DelMapCallBack('" + json + "')", null);
                    });
                }
                catch (System.Exception)
                {
                    _activity.RunOnUiThread(() =>
                    {
                        string json = Newtonsoft.Json.JsonConvert.SerializeObject(new { state = "", areaCode = "", downEnd = true });
                        AppContext.MainWebView.EvaluateJavascript("window.AndroidMethod.DelMapCallBack('" + json + "')", null);
                    });
                }
            });
        }
        /// <summary>
        /// Resolves the area folder and requires it to be strictly inside MapData. "350600" maps to
        /// MapData/350600. An empty code resolves to MapData itself, which is shorter than basePath
        /// with its trailing separator, and a code with ".." that climbs out of MapData fails the
        /// prefix check; both throw ArgumentException.
        /// </summary>
        private string GetAreaPath(string areaCode)
        {
            // The trailing separator keeps a sibling folder such as MapDataX from passing the
            // StartsWith test.
            string basePath = System.IO.Path.GetFullPath(_BasePath).TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            string areaPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(_BasePath, areaCode));
            if (areaPath.Length <= basePath.Length || !areaPath.StartsWith(basePath, StringComparison.Ordinal))
            {
                throw new ArgumentException("Invalid area code", nameof(areaCode));
            }
            return areaPath;
        }
        /// <summary>
        /// 获取已经下载的地图包信息和当前位置
        /// </summary>
        [Android.Webkit.JavascriptInterface]
        [Export("GetDownMapLocation")]
        public string GetDownMapLocation()
        {
            // A location request is only started here, not awaited, so this call returns the
            // values Location held before it.
            if (string.IsNullOrEmpty(Location.Describe))
            {
                AppContext.MyLocation.RequestLocation();
            }
            string areaCodes = string.Empty;
            if (Directory.Exists(_BasePath))
            {
                DirectoryInfo folder = new DirectoryInfo(_BasePath);
                foreach (var item in folder.GetDirectories())
                {
                    // Each area folder name is followed by a comma, so folders A and B give "A,B,"
                    // and no folders give an empty string.
                    areaCodes += item.Name + ",";
                }
            }
            // The stored Location coordinates are GCJ02 and are converted to WGS84 for the page.
            PointD Pt = CoodConvert.GCJ02ToGPS84(new PointD(Location.Lng, Location.Lat));
            return JsonConvert.SerializeObject(new { lat = Pt.Y, lng = Pt.X, state = Location.Describe, areaCodes });
        }
        /// <summary>
        /// 获取GPS坐标
        /// </summary>
        [Android.Webkit.JavascriptInterface]
        [Export("GetLocation")]
        public string GetLocation()
        {
            if (ContextCompat.CheckSelfPermission(_activity, Android.Manifest.Permission.AccessFineLocation) != (int)Android.Content.PM.Permission.Granted)
            {
                //如果没有权限，那么请求权限 申请权限
                ActivityCompat.RequestPermissions(_activity, new string[] { Android.Manifest.Permission.AccessFineLocation }, 0);
                // Without permission, the request is started and zeros are returned at once,
                // together with whatever Location.Describe currently holds.
                return JsonConvert.SerializeObject(new { Lat = 0, Lng = 0, State = Location.Describe });
            }
            else
            {
                // Creates and configures the shared locator once; later calls reuse the one held
                // in AppContext.
                if (AppContext.MyLocation == null)
                {
                    AppContext.MyLocation = new PublicService.Android.MyLocation(_activity.ApplicationContext);
                    AppContext.MyLocation.InitLocationOption();
                }
                if (string.IsNullOrEmpty(Location.Describe))
                {
                    AppContext.MyLocation.RequestLocation();
                }
                PointD Pt = CoodConvert.GCJ02ToGPS84(new PointD(Location.Lng, Location.Lat));
                return JsonConvert.SerializeObject(new { Lat = Pt.Y, Lng = Pt.X, State = Location.Describe });
            }
        }
        /// <summary>
        /// 获取版本号
        /// </summary>
        [Android.Webkit.JavascriptInterface]
        [Export("GetVersion")]
        public int GetVersion()
        {
            // Returns the version passed to the most recently constructed instance, since the
            // field is static.
            return _Version;
        }
        /// <summary>
        /// 更新APP
        /// </summary>
        [Android.Webkit.JavascriptInterface]
        [Export("UpdateApp")]
        public void UpdateApp()
        {
            // Returns immediately; the work in run happens on a new dedicated thread.
            Thread downLoadThread = new Thread(new ThreadStart(this.run));
            downLoadThread.Start();
        }

        private void installApk(string filePath)
        {
            Context context = _ApplicationContext;
            if (context == null)
            {
                return;
            }
            Intent intent = new Intent(Intent.ActionView);
            intent.SetDataAndType(Android.Net.Uri.Parse("file://" + filePath), "application/vnd.android.package-archive");
            // NewTask is needed because the intent is started from an application context rather
            // than an activity.
            intent.SetFlags(ActivityFlags.NewTask);
            context.StartActivity(intent);
        }

        private static int Download = 1;

    }
}
