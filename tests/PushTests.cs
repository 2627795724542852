/*
 * Checks that JPush broadcasts reach the page. Received notifications set the title and content
 * that the page reads, and an opened notification starts NotifyActivity. The other tests call
 * ReceiverHandler.Handle directly with built Bundles and read DemoApp.AppContext. They check which
 * actions change the latest title and that an exception from a handler does not escape.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Cn.Jpush.Android.Api;
using Notification.Droid.ReceiverHandlers;
using Xunit;

namespace Tests
{
    [Collection("phone")]
    public class PushTests
    {
        readonly Phone phone;

        public PushTests(Phone phone)
        {
            this.phone = phone;
            phone.Reset();
        }

        /// <summary>The title that the page reads, once it is expected (or after 10 s).</summary>
        string Title(string expected)
        {
            // Reads up to 100 times, 100 ms apart. The final read is returned whether it matched
            // or not, so a timeout shows up as a failed Equal.
            for (int i = 0; i < 100 && phone.Call("AndroidMethod.GetJpushTitle") != expected; i++)
            {
                Thread.Sleep(100);
            }
            return phone.Call("AndroidMethod.GetJpushTitle");
        }

        static Bundle Notice(string title)
        {
            var bundle = new Bundle();
            bundle.PutString(JPushInterface.ExtraNotificationTitle, title);
            // The alert is the title plus "!", so the test can tell the two fields apart.
            bundle.PutString(JPushInterface.ExtraAlert, title + "!");
            return bundle;
        }

        [Fact]
        public void ReceivedNotificationsReachThePageAndOpenedOnesTheNoticeScreen()
        {
            phone.Run("broadcast cn.jpush.android.intent.NOTIFICATION_RECEIVED cn.jpush.android.NOTIFICATION_CONTENT_TITLE=暴雨预警 cn.jpush.android.ALERT=今夜有暴雨");
            Assert.Equal("暴雨预警", Title("暴雨预警"));
            Assert.Equal("今夜有暴雨", phone.Call("AndroidMethod.GetJpushContent"));
            // A second notification must replace both the first title and its content.
            phone.Run("broadcast cn.jpush.android.intent.NOTIFICATION_RECEIVED cn.jpush.android.NOTIFICATION_CONTENT_TITLE=大风预警 cn.jpush.android.ALERT=明天有大风");
            Assert.Equal("大风预警", Title("大风预警"));
            Assert.Equal("明天有大风", phone.Call("AndroidMethod.GetJpushContent"));
            Assert.Contains("start NotifyActivity", phone.Run("broadcast cn.jpush.android.intent.NOTIFICATION_OPENED cn.jpush.android.NOTIFICATION_CONTENT_TITLE=大风预警", "start NotifyActivity"));
            // Runs the host's back command after NotifyActivity starts, since the same Phone
            // serves every later test.
            phone.Run("back");
        }

        [Fact]
        public async Task HandlerTakesEachActionItsHandlerAndDropsTheRest()
        {
            await ReceiverHandler.Handle(JPushInterface.ActionNotificationReceived, Notice("寒潮预警"));
            Assert.Equal("寒潮预警", DemoApp.AppContext.LatestPushNotificationTitle);
            Assert.Equal("寒潮预警!", DemoApp.AppContext.LatestPushAlert);

            // A blank action, a null bundle, an unrelated action and a message action must each
            // finish without throwing and leave the latest title unchanged.
            await ReceiverHandler.Handle(" ", Notice("blank"));
            await ReceiverHandler.Handle(JPushInterface.ActionNotificationReceived, null);
            await ReceiverHandler.Handle("cn.jpush.android.intent.CONNECTION", Notice("other"));
            await ReceiverHandler.Handle(JPushInterface.ActionMessageReceived, Notice("message"));
            Assert.Equal("寒潮预警", DemoApp.AppContext.LatestPushNotificationTitle);
        }

        [Fact]
        public async Task HandlerSwallowsAFailingHandlersError()
        {
            // Passes only if Handle completes normally, because awaiting would rethrow the
            // InvalidOperationException raised by GetString.
            await ReceiverHandler.Handle(JPushInterface.ActionNotificationReceived, new FailingBundle());
        }

        class FailingBundle : Bundle
        {
            public override string GetString(string key) => throw new InvalidOperationException(key);
        }
    }
}
