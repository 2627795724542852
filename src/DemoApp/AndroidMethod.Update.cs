/*
 * Downloads a new APK over HTTP into the app folder while a cancellable progress dialog is shown,
 * then installs it if the download finished. The dialog is built through RunOnUiThread. The copy
 * loop runs on the calling thread and sends each progress value back the same way. The Cancel
 * button and the loop share the cancelUpdate flag. Any exception ends the download quietly, the
 * dialog is still dismissed, and installApk is reached only for a download that completed.
 */
using Android.App;
using Android.Widget;
using System;
using System.IO;
using System.Net;

namespace DemoApp
{
    public partial class AndroidMethod
    {
        /// <summary>
        /// 下载新版本安装包，显示进度，完成后安装
        /// </summary>
        private void run()
        {
            // Resetting the flag here stops a cancel from an earlier run from ending this download
            // at once.
            cancelUpdate = false;
            progress = 0;
            mSavePath = _AppPath;
            _activity.RunOnUiThread(() =>
            {
                mProgress = new ProgressBar(_activity);
                mProgress.Max = 100;
                AlertDialog.Builder builder = new AlertDialog.Builder(_activity);
                builder.SetTitle("正在更新");
                builder.SetView(mProgress);
                // Cancel only sets the flag. The loop checks it before each 1 KB read, so writing
                // stops there and the partial file stays on disk.
                builder.SetNegativeButton("取消", (sender, e) => { cancelUpdate = true; });
                alertDialog = builder.Create();
                alertDialog.Show();
            });
            string apkFile = System.IO.Path.Combine(mSavePath, "zzqhfd.apk");
            bool downloaded = false;
            try
            {
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create("http://download.example:8050/zzqhfd/app/zzqhfd.apk");
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream input = response.GetResponseStream())
                {
                    Directory.CreateDirectory(mSavePath);
                    using (FileStream output = File.Create(apkFile))
                    {
                        long length = response.ContentLength;
                        long count = 0;
                        byte[] buffer = new byte[1024];
                        int numread;
                        while (!cancelUpdate && (numread = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            output.Write(buffer, 0, numread);
                            count += numread;
                            // The product is taken in long before dividing, so 512000 of 1024000
                            // bytes gives 50.
                            progress = (int)(count * 100 / length);
                            _activity.RunOnUiThread(() => { mProgress.Progress = progress; });
                        }
                    }
                }
                // This is true only when the stream ran out without a cancel; an exception above
                // skips it and leaves false.
                downloaded = !cancelUpdate;
            }
            catch (Exception)
            {
            }
            _activity.RunOnUiThread(() => { alertDialog.Dismiss(); });
            if (downloaded)
            {
                installApk(apkFile);
            }
        }
    }
}
