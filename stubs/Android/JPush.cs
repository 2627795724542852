// Stand-in for the JPush SDK binding (Cn.Jpush.Android.Api): the SDK's intent actions and extra keys, which
// the app's receiver and handlers use. The broadcasts themselves come from the host's `broadcast` command.
namespace Cn.Jpush.Android.Api
{
    public static class JPushInterface
    {
        public const string ActionRegistrationId = "cn.jpush.android.intent.REGISTRATION";
        public const string ActionMessageReceived = "cn.jpush.android.intent.MESSAGE_RECEIVED";
        public const string ActionNotificationReceived = "cn.jpush.android.intent.NOTIFICATION_RECEIVED";
        public const string ActionNotificationOpened = "cn.jpush.android.intent.NOTIFICATION_OPENED";
        public const string ExtraRegistrationId = "cn.jpush.android.REGISTRATION_ID";
        public const string ExtraTitle = "cn.jpush.android.TITLE";
        public const string ExtraMessage = "cn.jpush.android.MESSAGE";
        public const string ExtraExtra = "cn.jpush.android.EXTRA";
        public const string ExtraContentType = "cn.jpush.android.CONTENT_TYPE";
        public const string ExtraMsgId = "cn.jpush.android.MSG_ID";
        public const string ExtraNotificationTitle = "cn.jpush.android.NOTIFICATION_CONTENT_TITLE";
        public const string ExtraAlert = "cn.jpush.android.ALERT";
        public const string ExtraNotificationId = "cn.jpush.android.NOTIFICATION_ID";
    }
}
