/*
 * Hosts the app in one WebView with JavaScript enabled. An AndroidMethod instance is exposed to
 * pages as window.AndroidMethod before the start page loads. Native results reach the page through
 * shared AppContext fields. The camera result sets PhotographEnd, and NextToExit decides whether
 * Back closes the activity.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Webkit;
using PublicService.Android;

namespace DemoApp
{
    /// <summary>
    /// 主界面，网页通过AndroidMethod调用原生功能
    /// </summary>
    [Activity(Theme = "@style/AppTheme.NoActionBar")]
    public class MainActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            AppContext.MainWebView = new WebView(this);
            AppContext.MainWebView.Settings.JavaScriptEnabled = true;
            // The interface has to be added before LoadUrl so that the first page can already
            // reach it. The installed version code is passed along with it.
            AppContext.MainWebView.AddJavascriptInterface(new AndroidMethod(this, Resources, PackageManager.GetPackageInfo(PackageName, 0).VersionCode, ApplicationContext), "AndroidMethod");
            SetContentView(AppContext.MainWebView);
            AppContext.MyLocation = new MyLocation(ApplicationContext);
            AppContext.MyLocation.InitLocationOption();
            AppContext.MainWebView.LoadUrl("http://download.example:8050/zzqhfd/index.html");
        }

        /// <summary>
        /// 拍照返回（请求码9）
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (requestCode == 9)
            {
                // A taken photo gives 1 and any other result gives 2; results for other request
                // codes leave the field unchanged.
                AppContext.PhotographEnd = (byte)(resultCode == Result.Ok ? 1 : 2);
            }
        }

        /// <summary>
        /// 网页调用Exit()后才退出，否则网页后退
        /// </summary>
        public override void OnBackPressed()
        {
            if (AppContext.NextToExit)
            {
                Finish();
            }
            else
            {
                AppContext.MainWebView.GoBack();
            }
        }
    }
}
