/*
 * Handlers for JPush broadcasts, each naming through Action the one broadcast action it serves.
 * ReceiverHandler creates one instance of each BaseHandler subclass in the assembly and keys a
 * dictionary by Action. Each subclass therefore needs a parameterless constructor and an action
 * that no other subclass uses. The notification-opened handler starts the notification activity
 * with the push bundle. The notification-received handler copies the title and alert into shared
 * app state.
 */
using System;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Cn.Jpush.Android.Api;
using Newtonsoft.Json;

namespace Notification.Droid.ReceiverHandlers
{
    /// <summary>
    /// 广播接收基类
    /// </summary>
    public abstract class BaseHandler
    {
        /// <summary>
        /// Used as the key of ReceiverHandler's dictionary; two subclasses returning the same
        /// action make its static setup throw, so no handler would be registered.
        /// </summary>
        public abstract string Action { get; }

        /// <summary>
        /// The base version does nothing, so a subclass only needs to override it when it reacts to
        /// the bundle; ReceiverHandler calls it through Task.Run.
        /// </summary>
        public virtual void Handle(Bundle bundle)
        {
        }
    }
    /// <summary>
    /// 自定义消息送达
    /// </summary>
    public class MessageHandler : BaseHandler
    {
        public override string Action { get { return JPushInterface.ActionMessageReceived; } }

        public override void Handle(Bundle bundle)
        {
            string Title = bundle.GetString(JPushInterface.ExtraTitle);
            string Message = bundle.GetString(JPushInterface.ExtraMessage);
            string Extra = bundle.GetString(JPushInterface.ExtraExtra);
            string ContentType = bundle.GetString(JPushInterface.ExtraContentType);
            string FilePath = bundle.GetString("cn.jpush.android.FILE_PATH");
            string MsgID = bundle.GetString(JPushInterface.ExtraMsgId);
        }
    }
    /// <summary>
    /// 通知打开
    /// </summary>
    public class NotificationOpenHandler : BaseHandler
    {
        public override string Action { get { return JPushInterface.ActionNotificationOpened; } }
        public override void Handle(Bundle bundle)
        {
            string Title = bundle.GetString(JPushInterface.ExtraNotificationTitle);
            string Alert = bundle.GetString(JPushInterface.ExtraAlert);
            string Extra = bundle.GetString(JPushInterface.ExtraExtra);
            string NotificationID = bundle.GetString(JPushInterface.ExtraNotificationId);
            string MsgID = bundle.GetString(JPushInterface.ExtraMsgId);
            // 打开预警通知界面
            Intent intent = new Intent(Application.Context, typeof(DemoApp.NotifyActivity));
            // NewTask is needed because the activity is started from the application context
            // rather than an Activity, and Android refuses such a start without this flag.
            intent.SetFlags(ActivityFlags.NewTask);
            // Copies every push extra, so the activity can read the title, alert, extra and IDs
            // with the same JPushInterface keys.
            intent.PutExtras(bundle);
            Application.Context.StartActivity(intent);
        }
    }
    /// <summary>
    /// 通知到达
    /// </summary>
    public class NotificationReceivedHandler : BaseHandler
    {
        public override string Action { get { return JPushInterface.ActionNotificationReceived; } }

        public override void Handle(Bundle bundle)
        {
            string Title = bundle.GetString(JPushInterface.ExtraNotificationTitle);
            string Alert = bundle.GetString(JPushInterface.ExtraAlert);
            string Extra = bundle.GetString(JPushInterface.ExtraExtra);
            string NotificationID = bundle.GetString(JPushInterface.ExtraNotificationId);
            string MsgID = bundle.GetString(JPushInterface.ExtraMsgId);
            string ContentType = bundle.GetString(JPushInterface.ExtraContentType);
            string HtmlPath = bundle.GetString("cn.jpush.android.HTML_PATH");
            string HtmlRes = bundle.GetString("cn.jpush.android.HTML_RES");
            // Each arrival overwrites the stored values, so only the most recent notification's
            // title and alert are kept.
            DemoApp.AppContext.LatestPushNotificationTitle = Title;
            DemoApp.AppContext.LatestPushAlert = Alert;
        }
    }
    /// <summary>
    /// 极光推送服务注册
    /// </summary>
    public class RegistrationHandler : BaseHandler
    {
        /// <summary>
        /// The handler is only picked when the broadcast carries exactly this action.
        /// </summary>
        public override string Action { get { return JPushInterface.ActionRegistrationId; } }

        public override void Handle(Bundle bundle)
        {
            string registrationId = bundle.GetString(JPushInterface.ExtraRegistrationId);

        }
    }
}
