/*
 * Shows a layout with one button that opens MainActivity.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Com.Baidu.Location;
using JPush;
using PublicService.Android;

namespace DemoApp
{
    [Activity(Theme = "@style/AppTheme.NoActionBar")]
    public class FirstActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.Layout1);
            Button button = (Button)FindViewById(Resource.Id.first);
            button.Click += Btn_Click;
            
        }
        private void Btn_Click(object sender, EventArgs e)
        {
            
                Intent intent = new Intent(this, typeof(MainActivity));
                StartActivity(intent);
                // Finish removes this activity, so going back from MainActivity does not return to
                // this screen.
                Finish();
            
        }


    }
}
