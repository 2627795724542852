/*
 * Declares an Android activity, titled by its Label attribute, that only sets the activity_notify
 * layout on creation and holds no state.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Widget;

namespace DemoApp
{
    [Activity(Label = "预警通知")]
    public class NotifyActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_notify);
        }
    }
}
