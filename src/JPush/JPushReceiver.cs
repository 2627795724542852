/*
 * Receives JPush registration, message and notification broadcasts in the listed category. It
 * forwards each intent's action and extras to ReceiverHandler.Handle and keeps no state of its
 * own.
 */
using Android.App;
using Android.Content;
using Cn.Jpush.Android.Api;
using Notification.Droid.ReceiverHandlers;

namespace JPush
{
    /// <summary>
    /// 极光推送广播接收器，交给ReceiverHandler处理
    /// </summary>
    [BroadcastReceiver(Enabled = true, Exported = false)]
    [IntentFilter(new string[] { JPushInterface.ActionRegistrationId, JPushInterface.ActionMessageReceived, JPushInterface.ActionNotificationReceived, JPushInterface.ActionNotificationOpened }, Categories = new string[] { "cn.com.dalnenix.solvitro" })]
    public class JPushReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            ReceiverHandler.Handle(intent.Action, intent.Extras);
        }
    }
}
