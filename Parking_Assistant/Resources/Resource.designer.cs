#pragma warning disable 1591
[assembly: global::Android.Runtime.ResourceDesignerAttribute("Parking_Assistant.Resource", IsApplication=true)]

namespace Parking_Assistant
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int Icon = 0x7f020000;
        }

        public partial class Raw
        {
            public const int IMNotify = 0x7f040000;
        }
    }
}
