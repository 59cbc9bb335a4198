using Evtero.Scene;

namespace ReelsEngine
{
    public static class IconModelExtensions
    {
        /// <summary>
        /// The icon as Slot86's sticky wilds ask for it: with oneFrameAnimation the animated icon,
        /// whose actions give the animation's length, else the static one.
        /// </summary>
        public static SceneObject Icon(this IIconModel iconModel, int iconIndex, bool oneFrameAnimation)
        {
            return iconModel.Icon(iconIndex, animated: oneFrameAnimation);
        }
    }
}
