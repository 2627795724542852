/*
 * Registers the Android application class with JPush channel and app key metadata. At startup it
 * installs a StrictMode VM policy built from a new builder.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using JPush;
using PublicService.Android;

namespace DemoApp
{
    [Application]
    [MetaData("JPUSH_CHANNEL", Value = "developer-default")]
    [MetaData("JPUSH_APPKEY", Value = "YOUR_JPUSH_APPKEY")]
    public class Application : Android.App.Application
    {
        public const string JPUSH_MESSAGE_PERMISSION = "cn.com.dalnenix.solvitro.permission.JPUSH_MESSAGE";

        /// <summary>
        /// Xamarin.Android uses this constructor to wrap the Java-side application object when the
        /// runtime creates the managed instance.
        /// </summary>
        public Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            StrictMode.VmPolicy.Builder builder = new StrictMode.VmPolicy.Builder();
            StrictMode.SetVmPolicy(builder.Build());
            builder.DetectFileUriExposure();
        }
    }
}
