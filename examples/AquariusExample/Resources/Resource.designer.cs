[assembly: global::Android.Runtime.ResourceDesignerAttribute("AquariusExample.Resource", IsApplication=true)]

namespace AquariusExample
{
    public partial class Resource
    {
        public partial class Raw
        {
            public const int Beep = 0x7f040000;
        }
    }
}
