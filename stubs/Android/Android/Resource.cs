// Stand-in of Android.Resource: the platform's own resource ids (the values the platform gives them).
namespace Android
{
    public sealed partial class Resource
    {
        public sealed class Animation
        {
            public const int FadeIn = 17432576;
            public const int FadeOut = 17432577;
        }
        public sealed class Attribute
        {
            public const int ColorBackground = 16842801;
            public const int TextColorPrimary = 16842806;
            public const int TextColorSecondary = 16842808;
            public const int StateEnabled = 16842910;
            public const int StateActivated = 16843518;
            public const int actionBarSize = 16843499;
            public const int ColorControlNormal = 16843817;
            public const int ColorPrimary = 16843827;
            public const int ColorPrimaryDark = 16843828;
        }
        public sealed class Color
        {
            public const int PrimaryTextLight = 17170454;
        }
        public sealed class Id
        {
            public const int Content = 16908290;
            public const int Text1 = 16908308;
            public const int Text2 = 16908309;
            public const int Home = 16908332;
        }
        public sealed class Layout
        {
            public const int SimpleListItem1 = 17367043;
            public const int SimpleListItem2 = 17367044;
            public const int SimpleListItemMultipleChoice = 17367056;
        }
    }
}
