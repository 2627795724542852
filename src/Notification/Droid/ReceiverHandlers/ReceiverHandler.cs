using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Provider;
using Cn.Jpush.Android.Api;

namespace Notification.Droid.ReceiverHandlers
{
    /// <summary>
    /// 推送消息广播接收器
    /// </summary>
    public static class ReceiverHandler
    {

        /// <summary>
        /// Built once, in the type initializer, from every BaseHandler subclass in this assembly.
        /// Two subclasses with the same Action make ToDictionary throw. A subclass without a public
        /// parameterless constructor makes CreateInstance throw. Either failure leaves this type
        /// unusable.
        /// </summary>
        static Dictionary<string, BaseHandler> Handlers = System.Reflection.Assembly.GetExecutingAssembly().GetTypes().Where(t => t.IsSubclassOf(typeof(BaseHandler))).Select(t => (BaseHandler)Activator.CreateInstance(t)).ToDictionary(t => t.Action, t => t);

        /// <summary>
        /// 处理广播内容
        /// </summary>
        /// <param name="action"></param>
        /// <param name="bundle"></param>
        /// <returns></returns>
        public async static Task Handle(string action, Bundle bundle)
        {
            // Blank actions and missing bundles are dropped silently.
            if (string.IsNullOrWhiteSpace(action) || bundle == null)
            {
                return;
            }
            if (Handlers != null && Handlers.ContainsKey(action))
            {
                var handler = Handlers[action];
                // The handler runs off the caller's thread. The faulted continuation observes and
                // swallows the exception, so a failing handler's error is never left unobserved; the last
                // continuation runs either way, so Handle completes whether the handler failed or not.
                await Task.Run(() => handler.Handle(bundle)).ContinueWith(t =>
                {
                    t.Exception.Handle(e => true);
                }, TaskContinuationOptions.OnlyOnFaulted).ContinueWith(t =>
                {
                }, TaskContinuationOptions.None);
            }
        }


    }
}
