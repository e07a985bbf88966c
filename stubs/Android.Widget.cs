// Stand-in for Xamarin.Android's Mono.Android (Android.Widget, Android.Views, Android.Graphics, Android.Util);
// not the real library. What a widget shows is printed on the stand-in's screen. See README.md.
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Context context) { }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class LinearLayout : View
    {
        internal readonly List<View> Children = new List<View>();
        public LinearLayout(Context context) : base(context) { }
        /// <summary>
        /// An index of -1 makes List.Insert throw here, unlike Android, where -1 adds the child at
        /// the end.
        /// </summary>
        public void AddView(View child, int index) { Children.Insert(index, child); }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        internal int Resource { get; private set; }
        public void SetImageResource(int resId) { Resource = resId; }

        public void SetImageBitmap(Graphics.Bitmap bm)
        {
            StandIn.Device.Show(bm == null ? "[screen] picture: none" : "[screen] picture " + bm.Width + "x" + bm.Height);
        }
    }

    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        private readonly string _text;
        private Toast(Context context, string text, ToastLength duration) { _text = text; Duration = duration; View = new LinearLayout(context); }

        public View View { get; set; }
        public ToastLength Duration { get; set; }

        public static Toast MakeText(Context context, string text, ToastLength duration) { return new Toast(context, text, duration); }

        public void Show()
        {
            var layout = View as LinearLayout;
            var image = layout == null ? null : layout.Children.OfType<ImageView>().FirstOrDefault();
            StandIn.Device.Show("[toast " + Duration + "] " + _text + (image == null ? "" : " (image " + image.Resource + ")"));
        }
    }
}

namespace Android.Graphics
{
    public sealed class Bitmap : Java.Lang.Object
    {
        internal Bitmap(int width, int height) { Width = width; Height = height; }
        public int Width { get; private set; }
        public int Height { get; private set; }
    }

    /// <summary>Reads the size of PNG and JPEG data; anything else gives null, as on Android.</summary>
    public static class BitmapFactory
    {
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            if (data == null || length < 24) return null;
            if (data[offset] == 0x89 && data[offset + 1] == 'P' && data[offset + 2] == 'N' && data[offset + 3] == 'G')
                return new Bitmap(BigEndian(data, offset + 16, 4), BigEndian(data, offset + 20, 4));
            if (data[offset] != 0xFF || data[offset + 1] != 0xD8) return null;
            for (int pos = offset + 2; pos + 9 < offset + length && data[pos] == 0xFF; pos += 2 + BigEndian(data, pos + 2, 2))
            {
                byte marker = data[pos + 1];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    return new Bitmap(BigEndian(data, pos + 7, 2), BigEndian(data, pos + 5, 2));
            }
            return null;
        }

        private static int BigEndian(byte[] data, int at, int count)
        {
            int value = 0;
            for (int i = 0; i < count; i++) value = (value << 8) | data[at + i];
            return value;
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object { }
}

namespace Android.Util
{
    public static class Log
    {
        /// <summary>
        /// Returns 0 rather than the number of bytes written, as Android's Log.Debug does, and the
        /// line goes to standard error instead of logcat.
        /// </summary>
        public static int Debug(string tag, string msg) { System.Console.Error.WriteLine("D/" + tag + ": " + msg); return 0; }
    }
}
