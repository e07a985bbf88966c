using System;

namespace Aquarius
{
    using Android.Widget;

    public static partial class AppMessage
    {
        /// <summary>
        /// Does nothing without context or with an empty message. The toast is shown on the UI
        /// thread, so any thread may call this; every exception is swallowed. An image above 0 is
        /// shown beside the text, and Auto picks Long for a message of more than 20 characters.
        /// </summary>
        public static void ToastMsg(string message, int image, Duration duration)
        {
            Android.App.Activity activity = context;
            if (activity == null || string.IsNullOrEmpty(message)) return;

            activity.RunOnUiThread(() =>
            {
                try
                {
                    if (duration == Duration.Auto) duration = message.Length > 20 ? Duration.Long : Duration.Short;

                    Toast toast = Toast.MakeText(activity, message, duration == Duration.Long ? ToastLength.Long : ToastLength.Short);
                    if (image > 0)
                    {
                        // 在文字前加上图像
                        ImageView imageView = new ImageView(activity);
                        imageView.SetImageResource(image);
                        ((LinearLayout)toast.View).AddView(imageView, 0);
                    }
                    toast.Show();
                }
                catch
                {
                }
            });
        }
    }
}
