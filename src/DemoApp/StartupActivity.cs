/*
 * Launcher splash screen. On creation it asks for fine location permission if that is not yet
 * granted. On its first resume it waits three seconds in the background and then opens
 * MainActivity, whether or not permission was given. NoHistory removes it from the back stack once
 * the user leaves it, and the back key does nothing while it shows.
 */
using System;
using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using System.Threading.Tasks;
using PublicService.Android;
using Com.Baidu.Location;
using ICSharpCode.SharpZipLib.Zip;

namespace DemoApp
{
    [Activity(MainLauncher = true, NoHistory = true, Theme = "@style/AppSplash")]
    public class StartupActivity : AppCompatActivity, ActivityCompat.IOnRequestPermissionsResultCallback
    {
        /// <summary>
        /// 拒绝了
        /// </summary>
        bool _isRefuse = false;

        /// <summary>
        /// 已安排启动主界面
        /// </summary>
        bool _isStarted = false;

        /// <summary>
        /// This overload, for activities with persistable state, only passes the call on; the
        /// permission request is in the other OnCreate.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState, PersistableBundle persistentState)
        {
            base.OnCreate(savedInstanceState, persistentState);
        }
        /// <summary>
        /// 启动时申请定位权限（请求码0）
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (ContextCompat.CheckSelfPermission(this, Manifest.Permission.AccessFineLocation) != (int)Android.Content.PM.Permission.Granted)
            {
                ActivityCompat.RequestPermissions(this, new string[] { Manifest.Permission.AccessFineLocation }, 0);
            }
        }
        protected override void OnResume()
        {
            base.OnResume();
            // OnResume fires again each time the screen returns; only the first schedules the
            // delayed start of MainActivity.
            if (_isStarted)
                return;
            _isStarted = true;
            // SimulateStartup is async void, so this task finishes at its first await and the
            // delay continues on its own.
            Task startupWork = new Task(() =>
            {
                SimulateStartup();
            });
            startupWork.Start();

        }
        /// <summary>
        /// 禁用掉物理后退键功能
        /// </summary>
        public override void OnBackPressed()
        {
        }

        async void SimulateStartup()
        {
            await Task.Delay(3000);
            Intent intent = new Intent(this, typeof(MainActivity));
            StartActivity(intent);
        }
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            if (requestCode == 0)
            {
                // An empty result, as when the request is cancelled, counts as a refusal. A
                // refusal only sets _isRefuse and shows a hint; it does not stop MainActivity from
                // starting.
                if (grantResults.Length != 1 || grantResults[0] != Android.Content.PM.Permission.Granted)
                {
                    _isRefuse = true;
                    Toast.MakeText(Application.Context, "建议开启GPS权限，否则无法获取准确的位置信息", ToastLength.Short).Show();
                }
            }
            else
            {
                // This class only issues request code 0, so any other code gets this generic
                // notice.
                Toast.MakeText(Application.Context, "未知请求", ToastLength.Short).Show();
            }
        }

    }
}
