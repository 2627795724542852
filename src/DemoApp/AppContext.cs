/*
 * Holds static values for the whole app process that any code can read or set. Nothing here
 * assigns them, so the strings and objects start as null, NextToExit as false and PhotographEnd as
 * 0.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using PublicService.Android;
using System;

namespace DemoApp
{
    public static class AppContext
    {
        public static string LatestPushNotificationTitle { get; set; }
        public static string LatestPushAlert { get; set; }
        public static bool NextToExit;

        /// <summary>
        /// Map主界面的webView
        /// </summary>
        public static WebView MainWebView;

        public static MyLocation MyLocation;

        public static byte PhotographEnd;
    }

}
