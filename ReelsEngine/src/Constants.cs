namespace ReelsEngine
{
    public static class Constants
    {
        /// <summary>
        /// The name of an icon's own animation: the default (empty) action name.
        /// </summary>
        public const string DEFAULT_ANIMATION_ID = "";
    }
}
