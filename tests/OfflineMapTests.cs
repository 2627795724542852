/*
 * Drives the app's offline map commands through the shared Phone. DownMap fetches an area's zip
 * from the local server, and the tests check the progress callbacks, the files unpacked under
 * MapData and what the Offline page call then returns for a tile. Tile sends one Offline call for
 * the fixed level and column from Caches, so each test downloads first and reads afterwards. Other
 * tests cover a package the server lacks, a stopped server, DelMap and the weather call.
 */
using System;
using System.IO;
using System.IO.Compression;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    [Collection("phone")]
    public class OfflineMapTests
    {
        readonly Phone phone;

        public OfflineMapTests(Phone phone)
        {
            this.phone = phone;
            phone.Reset();
        }

        /// <summary>
        /// This is the folder where DownMap unpacks area 350600, which Phone serves from the start.
        /// </summary>
        string Area => Path.Combine(phone.Storage, "MapData", "350600");

        /// <summary>
        /// Builds the Offline call's JSON by hand. Reading a tile that no unpacked area holds gives
        /// a null base64, as the Row + 1 checks show.
        /// </summary>
        string Tile(int row, int col = Caches.Col) => phone.Call("AndroidMethod.Offline {\"tilematrix\":" + Caches.Level + ",\"tilerow\":" + row + ",\"tilecol\":" + col + ",\"offset\":0}");

        [Fact]
        public void DownMapFetchesAndUnpacksTheAreaThatOfflineThenReads()
        {
            // Waits for the completion state, so every callback the download printed is already in
            // shown when the asserts run.
            string shown = phone.Run("AndroidMethod.DownMap 350600", "下载完成");
            Assert.Contains("window.downDes('{\"areaCode\":\"350600\",\"state\":\"正在建立连接\",\"downEnd\":false}')", shown);
            Assert.Contains("window.percent('{\"areaCode\":\"350600\",\"percent\":", shown);
            Assert.Contains("window.downDes('{\"areaCode\":\"350600\",\"state\":\"下载完成\",\"downEnd\":true}')", shown);
            Assert.True(File.Exists(Path.Combine(Area, "conf.xml")));
            Assert.True(Directory.Exists(Path.Combine(Area, "_alllayers")));
            // The downloaded zip must be gone once it is unpacked, leaving only the extracted
            // cache in the area.
            Assert.False(File.Exists(Path.Combine(Area, "350600.zip")));
            // areaCodes is checked as text that holds the code followed by a comma.
            Assert.Contains("350600,", (string)JObject.Parse(phone.Call("AndroidMethod.GetDownMapLocation"))["areaCodes"]);
            // The tile at Caches.Row comes back as exactly the bytes of Caches.Tile.
            Assert.Equal(Convert.ToBase64String(Caches.Tile), (string)JObject.Parse(Tile(Caches.Row))["base64"]);
            Assert.Null((string)JObject.Parse(Tile(Caches.Row + 1))["base64"]);
        }

        [Fact]
        public void OfflinePassesOverAnAreaThatLacksTheTile()
        {
            // 350603 is a compact-V2 cache; 350604 an exploded one whose tile stands a column to the right.
            string cache = Caches.Write(Caches.Exploded), loose = Path.Combine(cache, "_alllayers", "L03", "R00000A05");
            // After this rename the two reads below need different areas: Col is answered from
            // 350603 and Col + 1 from 350604.
            File.Move(Path.Combine(loose, "C0000012C.png"), Path.Combine(loose, "C0000012D.png"));
            ZipFile.CreateFromDirectory(Caches.Write(Caches.CompactV2), Path.Combine(phone.Served, "350603.zip"));
            ZipFile.CreateFromDirectory(cache, Path.Combine(phone.Served, "350604.zip"));
            phone.Run("AndroidMethod.DownMap 350603", "下载完成");
            phone.Run("AndroidMethod.DownMap 350604", "下载完成");
            Assert.Equal(Convert.ToBase64String(Caches.Tile), (string)JObject.Parse(Tile(Caches.Row))["base64"]);
            Assert.Equal(Convert.ToBase64String(Caches.Tile), (string)JObject.Parse(Tile(Caches.Row, Caches.Col + 1))["base64"]);
        }

        [Fact]
        public void DownMapUnpacksAgainOverAnAreaThatOfflineRead()
        {
            // One compact and one compact-V2 cache are served, so downloading again is checked
            // over each layout.
            ZipFile.CreateFromDirectory(Caches.Write(Caches.Compact), Path.Combine(phone.Served, "350605.zip"));
            ZipFile.CreateFromDirectory(Caches.Write(Caches.CompactV2), Path.Combine(phone.Served, "350606.zip"));
            phone.Run("AndroidMethod.DownMap 350605", "下载完成");
            phone.Run("AndroidMethod.DownMap 350606", "下载完成");
            Assert.Equal(Convert.ToBase64String(Caches.Tile), (string)JObject.Parse(Tile(Caches.Row))["base64"]);
            Assert.Null((string)JObject.Parse(Tile(Caches.Row + 1))["base64"]);
            // A second download of the same areas must still reach the completion state over
            // folders that the first run unpacked and that Offline has already read.
            Assert.Contains("下载完成", phone.Run("AndroidMethod.DownMap 350605", "下载完成"));
            Assert.Contains("下载完成", phone.Run("AndroidMethod.DownMap 350606", "下载完成"));
            Assert.Equal(Convert.ToBase64String(Caches.Tile), (string)JObject.Parse(Tile(Caches.Row))["base64"]);
        }

        [Fact]
        public void DownMapReportsAnAreaWithoutPackage()
        {
            // No 999999.zip is served, so the app must report the missing package through
            // downToast.
            Assert.Contains("window.downToast('服务器未找到对应的地图包')", phone.Run("AndroidMethod.DownMap 999999", "downToast"));
        }

        [Fact]
        public void RemoteCallsFailQuietlyWithTheServerStopped()
        {
            // The server is stopped before any call, so the download fails and the weather call
            // returns an empty string.
            phone.Server.Stop();
            try
            {
                Assert.Contains("window.downToast('下载失败,请重试')", phone.Run("AndroidMethod.DownMap 350601", "downToast"));
                Assert.Equal("", phone.Call("AndroidMethod.GetMeteo"));
            }
            finally
            {
                // The server is restarted in finally because it belongs to the Phone fixture that
                // every later test in the collection uses.
                phone.Server.Start();
            }
        }

        [Fact]
        public void DelMapRemovesTheArea()
        {
            // The area folder is made by hand, so DelMap is tested without a download first.
            Directory.CreateDirectory(Path.Combine(phone.Storage, "MapData", "350602"));
            Assert.Contains("window.AndroidMethod.DelMapCallBack('{\"state\":\"\",\"areaCode\":\"350602\",\"downEnd\":true}')", phone.Run("AndroidMethod.DelMap 350602", "DelMapCallBack"));
            Assert.False(Directory.Exists(Path.Combine(phone.Storage, "MapData", "350602")));
        }

        [Fact]
        public void GetMeteoGivesTheWeatherWithoutDegreeSigns()
        {
            // The served file has 25℃, and the page must get the same JSON with the degree sign
            // dropped.
            Assert.Equal("{\"weatherinfo\":{\"city\":\"漳州\",\"temp1\":\"25\"}}", phone.Call("AndroidMethod.GetMeteo"));
        }
    }
}
