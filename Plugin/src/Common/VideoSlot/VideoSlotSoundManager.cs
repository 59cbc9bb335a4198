/*
 * A sound manager that turns a sound name into the path slot/sounds/{name}.ogg; for example "spin"
 * becomes "slot/sounds/spin.ogg".
 */
using Evtero;
using Evtero.Content;
using Slots.Common;
using Slots.Common.DeviceInfo;


namespace Plugin.Common.VideoSlot
{
    internal class VideoSlotSoundManager : SoundManager
    {
        public VideoSlotSoundManager(IPlatform platform, IContentManager contentManager, UserSettings userSettings)
            : base(platform, contentManager, userSettings)
        {
        }

        protected override string GetFileName(string name)
        {
            return string.Format("slot/sounds/{0}.ogg", name);
        }
    }
}
