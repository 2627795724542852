/*
 * Checks the TakeAPicture page call for its library and camera actions, plus TakeAPicture2, by
 * setting ANDROID_GALLERY, ANDROID_CAMERA and ANDROID_DENIED. Each test instance writes a small
 * fixed file whose base64 the answers must match. Reset in the constructor clears those variables,
 * so each test sets only what it needs.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    [Collection("phone")]
    public class PhotoTests
    {
        readonly Phone phone;
        readonly string photo = Path.GetTempFileName();

        public PhotoTests(Phone phone)
        {
            this.phone = phone;
            phone.Reset();
            // Fixed bytes let the returned base64 be compared exactly with the file's contents.
            File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 0xFF, 0xD9 });
        }

        JObject Picture(string action) => JObject.Parse(phone.Call("AndroidMethod.TakeAPicture " + action));

        [Fact]
        public void LibraryGivesThePickedPhoto()
        {
            // With no ANDROID_GALLERY set, msg reports that no picture was chosen.
            Assert.Equal("未选择图片", (string)Picture("library")["msg"]);
            Environment.SetEnvironmentVariable("ANDROID_GALLERY", photo);
            JObject picked = Picture("library");
            Assert.True((bool)picked["isok"]);
            Assert.Equal(Convert.ToBase64String(File.ReadAllBytes(photo)), (string)picked["base64"]);
            Assert.Equal(photo, (string)picked["path"]);
            // Denying storage read access afterwards must refuse the call even though a picked
            // photo is still set.
            Environment.SetEnvironmentVariable("ANDROID_DENIED", "android.permission.READ_EXTERNAL_STORAGE");
            JObject refused = Picture("library");
            Assert.False((bool)refused["isok"]);
            Assert.Equal("没有权限访问照片库", (string)refused["msg"]);
        }

        [Fact]
        public void CameraGivesThePhotoItWroteUnderPictures()
        {
            Assert.False((bool)Picture("camera")["isok"]);
            Environment.SetEnvironmentVariable("ANDROID_CAMERA", photo);
            JObject taken = Picture("camera");
            Assert.True((bool)taken["isok"]);
            // fileName holds only the extension, not a full file name.
            Assert.Equal("jpg", (string)taken["fileName"]);
            Assert.Equal(Convert.ToBase64String(File.ReadAllBytes(photo)), (string)taken["base64"]);
            Assert.StartsWith(Path.Combine(phone.Storage, "Pictures"), (string)taken["path"]);
        }

        [Fact]
        public void TakeAPicture2AsksForAnImage()
        {
            // Run is given no expect here, so the intent line must already be on screen when
            // Execute returns.
            Assert.Contains("act=android.intent.action.GET_CONTENT typ=image/*", phone.Run("AndroidMethod.TakeAPicture2"));
            Assert.True(Directory.Exists(Path.Combine(phone.Storage, "Pictures", "CameraAppDemo")));
        }
    }
}
