/*
 * Resource naming that places icons and sounds in their own folders by overriding only the icons
 * scene path and the sounds scene path.
 */
namespace Plugin.Common.Slot.Slot
{
    internal class SeparatedResourceNameConvention : DefaultResourceNameConvention
    {
        public override string IconsSceneName
        {
            get { return "slot/icons/icons.object"; }
        }

        public override string SoundSceneName
        {
            get { return "slot/sounds/sounds.object"; }
        }
    }
}
