/*
 * Builds icon object names by appending the icon number to a static or an animated prefix.
 */
namespace ReelsEngine
{
    public class DefaultIconNameConvention : IIconNameConvention
    {
        #region Properties

        private string staticPattern;
        private string animatedPattern;

        #endregion

        public DefaultIconNameConvention(string staticPattern, string animatedPattern)
        {
            this.staticPattern = staticPattern;
            this.animatedPattern = animatedPattern;
        }

        #region Implementation of IIconNameConvention

        public string GetName(int iconIndex, bool isAnimated)
        {
            if (isAnimated)
            {
                return animatedPattern + iconIndex;
            }

            return staticPattern + iconIndex;
        }

        public string GetSoundName(int iconIndex)
        {
            // With staticPattern "icon_" and index 3 this yields "icon_3_sound". Because the
            // prefix becomes part of the format string, any braces in it are read as format items.
            return string.Format(staticPattern + "{0}_sound", iconIndex);
        }

        #endregion
    }
}
