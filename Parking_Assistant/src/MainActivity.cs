/*
 * Launcher activity that sets itself as context for the Aquarius helpers and creates msgHandler
 * around OnMessage. It then shows a full-screen image view and starts MainService. MainService
 * reports results through msgHandler. OnMessage toasts location and alarm results and decodes
 * street-view bytes into the view.
 */
using Aquarius;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Widget;

namespace Parking_Assistant
{
    [Activity(Label = "Parking Assistant", MainLauncher = true)]
    public class MainActivity : Activity
    {
        /// <summary>
        /// 服务把结果传回主UI线程的句柄
        /// </summary>
        public static MsgHandler msgHandler = null;

        private ImageView _streetView = null;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // These contexts must be set before anything, the service included, calls the helpers;
            // AppMessage.ToastMsg does nothing while its context is null.
            AppInfo.context = this;
            AppMessage.context = this;
            AppAudio.context = this;
            AppAlarm.context = this;

            // Set before StartService so the handler exists when the service first reports.
            msgHandler = new MsgHandler(OnMessage);

            _streetView = new ImageView(this);
            SetContentView(_streetView);

            StartService(new Intent(this, typeof(MainService)));
        }

        private void OnMessage(MainService.Behavior behavior, object data)
        {
            switch (behavior)
            {
                case MainService.Behavior.GetLastKnownLocation:
                    AppMessage.ToastMsg(new Position((byte[])data).ToString());
                    break;

                case MainService.Behavior.GetStreetView:
                case MainService.Behavior.UpdateStreetView:
                    // DecodeByteArray returns null for bytes it cannot decode, and a null bitmap
                    // clears the view.
                    byte[] picture = (byte[])data;
                    _streetView.SetImageBitmap(BitmapFactory.DecodeByteArray(picture, 0, picture.Length));
                    break;

                case MainService.Behavior.SetAlarm:
                    AppMessage.ToastMsg((string)data);
                    break;
            }
        }
    }
}
