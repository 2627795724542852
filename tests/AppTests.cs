/*
 * Drives the app's screens and the page's AndroidMethod calls through the Phone fixture shared by
 * the "phone" collection, then checks the text that comes back for activity starts and finishes,
 * toasts, page scripts, loaded URLs and intents. xUnit runs the tests of one collection one after
 * another, and each constructor calls Reset before its test. Some tests set the environment
 * variables that the stubs read, such as ANDROID_DENIED and ANDROID_STORAGE, to steer permission
 * refusals and storage.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    [Collection("phone")]
    public class AppTests
    {
        readonly Phone phone;

        public AppTests(Phone phone)
        {
            this.phone = phone;
            phone.Reset();
        }

        [Fact]
        public void SplashOpensTheMainScreenWithItsPage()
        {
            string shown = phone.Shown;
            Assert.Contains("start StartupActivity", shown);
            // Checks the order as well as the presence, so the main screen has to open after the
            // splash.
            Assert.True(shown.IndexOf("start MainActivity") > shown.IndexOf("start StartupActivity"));
            Assert.Contains("load http://download.example:8050/zzqhfd/", shown);
        }

        [Fact]
        public void SplashShowsTheRefusalOfTheLocationPermission()
        {
            // The permission stub refuses what this names, so the splash's fine-location check
            // fails and the test expects it to show its GPS advice as a toast.
            Environment.SetEnvironmentVariable("ANDROID_DENIED", "android.permission.ACCESS_FINE_LOCATION");
            Assert.Contains("toast 建议开启GPS权限", phone.Run("start StartupActivity"));
            // Environment variables belong to the whole test process, so this one is cleared
            // before the second run, which then has to show no toast at all.
            Environment.SetEnvironmentVariable("ANDROID_DENIED", null);
            Assert.DoesNotContain("toast", phone.Run("start StartupActivity", "start MainActivity"));
        }

        [Fact]
        public void GetVersionGivesTheManifestVersionCode()
        {
            Assert.Equal("1", phone.Call("AndroidMethod.GetVersion"));
        }

        [Fact]
        public void ShowToastCallsThePage()
        {
            Assert.Contains("script window.test('你好')", phone.Run("AndroidMethod.ShowToast 你好"));
        }

        [Fact]
        public void ShareOpensTheChooserWithTheDownloadLink()
        {
            string shown = phone.Run("AndroidMethod.Share");
            Assert.Contains("act=android.intent.action.CHOOSER", shown);
            Assert.Contains("act=android.intent.action.SEND typ=text/plain", shown);
            Assert.Contains("http://download.example:8050/zzqhfd/app/appDownload.html", shown);
            // Share's bool result, printed by the host in lower case.
            Assert.Contains("=> true", shown);
        }

        [Fact]
        public void CallPhoneOpensTheDialer()
        {
            Assert.Contains("Intent { act=android.intent.action.DIAL dat=tel:05961234567 }", phone.Run("AndroidMethod.CallPhone 05961234567"));
        }

        [Fact]
        public void FirstScreenButtonOpensTheMainScreen()
        {
            phone.Run("start FirstActivity");
            string shown = phone.Run("click first");
            Assert.Contains("start MainActivity", shown);
            Assert.Contains("finish FirstActivity", shown);
        }

        [Fact]
        public void NotifyScreenShowsItsLayout()
        {
            Assert.Contains("start NotifyActivity", phone.Run("start NotifyActivity"));
            phone.Run("back");
        }

        [Fact]
        public void BackLeavesTheMainScreenOnlyAfterExit()
        {
            phone.Run("start MainActivity");
            // The first Back has to leave the main screen open, and only after Exit does Back
            // finish it.
            Assert.DoesNotContain("finish MainActivity", phone.Run("back"));
            phone.Run("AndroidMethod.Exit");
            Assert.Contains("finish MainActivity", phone.Run("back"));
        }

        [Fact]
        public void KillProcessEndsTheProcess()
        {
            // A second host process of its own is started, so the test can wait for it to exit (up
            // to 30 seconds) and read everything it printed.
            var start = new ProcessStartInfo("dotnet", "AndroidHost.dll") { RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = AppContext.BaseDirectory };
            // The new host gets the fixture's storage folder through ANDROID_STORAGE.
            start.Environment["ANDROID_STORAGE"] = phone.Storage;
            using (Process host = Process.Start(start))
            {
                host.StandardInput.WriteLine("AndroidMethod.KillProcess");
                Assert.True(host.WaitForExit(30000));
                Assert.Contains("start MainActivity", host.StandardOutput.ReadToEnd());
            }
        }
    }
}
