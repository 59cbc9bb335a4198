namespace BrivaRix.Android
{
    /// <summary>
    /// The ids of the app's resources (Resources/), as the Android build gives them.
    /// </summary>
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int PushNotificationIcon = 0x7f020000;
        }

        public partial class Layout
        {
            public const int CustomLayout = 0x7f030000;
        }

        public partial class String
        {
            public const int AppName = 0x7f040000;
        }

        public partial class Id
        {
            public const int customLayoutTitle = 0x7f050000;
            public const int customLayoutMessage = 0x7f050001;
        }
    }
}
