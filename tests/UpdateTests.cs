/*
 * Runs UpdateApp against the served package. It must show the updating dialog, copy the exact
 * served bytes to qhfd under storage and ask to install them. When the package is hidden, it must
 * close the dialog without an install intent.
 */
using System.IO;
using Xunit;

namespace Tests
{
    [Collection("phone")]
    public class UpdateTests
    {
        readonly Phone phone;

        public UpdateTests(Phone phone)
        {
            this.phone = phone;
            phone.Reset();
        }

        [Fact]
        public void UpdateAppDownloadsAndInstallsThePackage()
        {
            string installed = Path.Combine(phone.Storage, "qhfd", "zzqhfd.apk");
            string shown = phone.Run("AndroidMethod.UpdateApp", "package-archive");
            Assert.Contains("dialog 正在更新", shown);
            Assert.Contains("Intent { act=android.intent.action.VIEW dat=file://" + installed + " typ=application/vnd.android.package-archive", shown);
            Assert.Equal(File.ReadAllBytes(Path.Combine(phone.Served, "zzqhfd", "app", "zzqhfd.apk")), File.ReadAllBytes(installed));

            string served = Path.Combine(phone.Served, "zzqhfd", "app", "zzqhfd.apk");
            // The package is hidden by renaming it and restored in finally, because later tests
            // share the served folder.
            File.Move(served, served + ".away");
            try
            {
                // Waits for the dialog to close, since no install line will come.
                shown = phone.Run("AndroidMethod.UpdateApp", "dialog closed");
                Assert.Contains("dialog closed", shown);
                Assert.DoesNotContain("package-archive", shown);
            }
            finally
            {
                File.Move(served + ".away", served);
            }
        }
    }
}
